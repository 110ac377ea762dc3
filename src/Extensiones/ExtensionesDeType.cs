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
		/// <param name="fromType">Tipo a comprobar</param>
		/// <param name="targetType">Tipo destino</param>
		/// <returns>true si el tipo origen es asignable al tipo destino</returns>
		public static bool IsAssignableTo(this Type fromType, Type targetType)
		{
			// A null target type gives false instead of throwing.
			return targetType != null && targetType.IsAssignableFrom(fromType);
		}
	}
}
