namespace Dalrazo.Modelos
{
	/// <summary>
	/// Texto secreto (una contraseña, una clave) que no se expone en ninguna propiedad pública,
	/// de modo que un serializador no lo escribe
	/// </summary>
	/// <seealso cref="Dalrazo.Jsons.Conversores.ConversorSecreto"/>
	public class Secreto
	{
		private readonly string valor;

		private Secreto(string p_valor)
		{
			valor = p_valor;
		}

		/// <summary>
		/// Guarda un texto como secreto
		/// </summary>
		/// <param name="p_valor">Texto secreto</param>
		public static explicit operator Secreto(string p_valor) => new(p_valor);

		/// <summary>
		/// Obtiene el texto del secreto
		/// </summary>
		/// <param name="p_secreto">Secreto</param>
		public static explicit operator string(Secreto p_secreto) => p_secreto?.valor;
	}
}
