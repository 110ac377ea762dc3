using System;
using System.Text.Json.Serialization.Metadata;

namespace Dalrazo.Jsons.Extensiones
{
	/// <summary>
	/// Contiene extensiones para trabajar con tipos
	/// </summary>
	static class ExtensionesDeType
	{
		/// <summary>
		/// Comprueba que un tipo es compatible con el tipo destino
		/// </summary>
		/// <param name="p_tipo">Tipo a comprobar</param>
		/// <param name="p_tipoDestino">Tipo destino</param>
		/// <returns>true si el tipo origen es asignable al tipo destino</returns>
		public static bool IsAssignableTo(this Type p_tipo, Type p_tipoDestino)
		{
			// A null target type gives false instead of throwing.
			return p_tipoDestino != null && p_tipoDestino.IsAssignableFrom(p_tipo);
		}
	}
}
