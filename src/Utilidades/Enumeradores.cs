using System.Reflection;
using System.Runtime.Serialization;

namespace Dalrazo.Utilidades
{
	/// <summary>
	/// Contiene utilidades para trabajar con enumerados
	/// </summary>
	public static class Enumeradores
	{
		/// <summary>
		/// Obtiene el miembro de un enumerado a partir de su valor [EnumMember] o de su nombre, sin distinguir mayúsculas
		/// </summary>
		/// <param name="p_valor">Texto del miembro</param>
		/// <param name="p_tipoEnum">Tipo del enumerado</param>
		/// <returns>El miembro del enumerado</returns>
		public static object MapeaEnum(string p_valor, Type p_tipoEnum)
		{
			foreach (var v_campo in p_tipoEnum.GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (string.Equals(v_campo.GetCustomAttribute<EnumMemberAttribute>()?.Value, p_valor, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(v_campo.Name, p_valor, StringComparison.OrdinalIgnoreCase))
				{
					return v_campo.GetValue(null);
				}
			}

			throw new ArgumentException($"'{p_valor}' no es un miembro de {p_tipoEnum.Name}", nameof(p_valor));
		}
	}
}
