using System;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace Dalrazo.Jsons.Conversores
{
	/// <summary>
	/// Genera un conversor para un DateTime con formato dado
	/// </summary>
	public class ConversorDateTime : JsonConverter<DateTime>
	{
		private readonly string Format;

		/// <summary>
		/// Genera un conversor para System.DateTime con formato dado
		/// </summary>
		/// <param name="format">Formato para el String</param>
		public ConversorDateTime(string format)
		{
			Format = format;
		}

		/// <summary>
		/// Escribe una fecha convertida en string
		/// </summary>
		/// <param name="writer">Escritor json</param>
		/// <param name="date">Fecha a escribir</param>
		/// <param name="options">Opciones de serialización</param>
		public override void Write(Utf8JsonWriter writer, DateTime date, JsonSerializerOptions options)
		{
			// Formats with the current culture, so the separators in the output can change with
			// the thread's culture settings.
			writer.WriteStringValue(date.ToString(Format));
		}

		/// <summary>
		/// Lee un string y crea un DateTime
		/// </summary>
		/// <param name="reader">Lector JSON</param>
		/// <param name="typeToConvert">Tipo al que convertir</param>
		/// <param name="options">Opciones de deserialización</param>
		public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		{
			// Parses freely with the current culture instead of the stored format, so text that
			// Write produced in another culture may be read differently.
			return DateTime.Parse(reader.GetString());
		}
	}
}
