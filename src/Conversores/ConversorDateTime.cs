using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace Dalrazo.Jsons.Conversores
{
	/// <summary>
	/// Genera un conversor para un DateTime con formato dado
	/// </summary>
	public class ConversorDateTime : JsonConverter<DateTime>
	{
		private readonly string formato;

		/// <summary>
		/// Genera un conversor para System.DateTime con formato dado
		/// </summary>
		/// <param name="format">Formato para el String</param>
		public ConversorDateTime(string format)
		{
			formato = format;
		}

		/// <summary>
		/// Escribe una fecha convertida en string
		/// </summary>
		/// <param name="writer">Escritor json</param>
		/// <param name="date">Fecha a escribir</param>
		/// <param name="options">Opciones de serialización</param>
		public override void Write(Utf8JsonWriter writer, DateTime date, JsonSerializerOptions options)
		{
			// Formats with the invariant culture, so the output follows the format on every machine.
			writer.WriteStringValue(date.ToString(formato, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Lee un string y crea un DateTime
		/// </summary>
		/// <param name="reader">Lector JSON</param>
		/// <param name="typeToConvert">Tipo al que convertir</param>
		/// <param name="options">Opciones de deserialización</param>
		public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		{
			// Parses with the stored format and the invariant culture, the same that Write uses;
			// other text, such as a date with a time for ConversorDate, is parsed freely with the
			// current culture.
			string v_texto = reader.GetString();
			if (DateTime.TryParseExact(v_texto, formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime v_fecha))
			{
				return v_fecha;
			}
			return DateTime.Parse(v_texto);
		}
	}
}
