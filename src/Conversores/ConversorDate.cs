using System;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace Dalrazo.Jsons.Conversores
{
	/// <summary>
	/// Conversor para una fecha
	/// </summary>
	public class ConversorDate : ConversorDateTime
	{
		
		/// <summary>
		/// Genera un conversor para System.DateTime con formato yyyy-MM-dd
		/// </summary>
		public ConversorDate() : base("yyyy-MM-dd") {}

		/// <summary>
		/// Lee un string y lo convierte a un DateTime
		/// </summary>
		/// <param name="reader">Lector json</param>
		/// <param name="typeToConvert">Tipo al que convertir</param>
		/// <param name="options">Opciones de conversión</param>
		public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		{
			// Drops the time of day so that only the date is kept, even if the incoming text
			// contains a time.
			return base.Read(ref reader, typeToConvert, options).Date;
		}
	}
}
