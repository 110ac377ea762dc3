/*
 * Checks the project's JSON converters by building serializer options that hold only the
 * converters under test, then comparing exact text or the parsed result. ConversorDynamic turns
 * JSON into dictionaries, arrays and typed scalars and back, ConversorSecreto masks secrets, the
 * date converters fix a text format, and ConversorType writes a JSON Schema for a CLR type. Each
 * test builds its own options, so no converter state is shared between tests.
 */
using System.Text.Json;
using Dalrazo.Jsons.Conversores;
using Dalrazo.Jsons.Modelos;
using Dalrazo.Modelos;
using Xunit;

namespace Dalrazo.Jsons.Tests
{
	public class ConversoresTests
	{
		/// <summary>
		/// Starts from default options, not Web defaults, and adds the converters in the order
		/// given.
		/// </summary>
		private static JsonSerializerOptions Opciones(params System.Text.Json.Serialization.JsonConverter[] p_conversores)
		{
			var v_opciones = new JsonSerializerOptions();
			foreach (var v_conversor in p_conversores)
			{
				v_opciones.Converters.Add(v_conversor);
			}
			return v_opciones;
		}

		[Fact]
		public void ConversorDynamicLeeCadaTipoDeValor()
		{
			var v_opciones = Opciones(new ConversorDynamic());
			// The cast shows that a JSON object comes back as IDictionary<string, object>, and
			// each scalar is checked against the CLR type the converter picks for it.
			var v_objeto = (IDictionary<string, object>)JsonSerializer.Deserialize<dynamic>("""
				{"i":1,"l":3000000000,"d":1.5,"f":"2024-01-31","h":"08:05:00","fh":"2024-01-31T08:05:00",
				 "t":"hola","b":true,"n":null,"o":{"x":1},"a":[1,"dos"]}
				""", v_opciones);

			Assert.Equal(1, v_objeto["i"]);
			// 3000000000 is above Int32.MaxValue (2147483647), so this number must come back as
			// long while 1 stays int and 1.5 becomes double.
			Assert.Equal(3000000000L, v_objeto["l"]);
			Assert.Equal(1.5, v_objeto["d"]);
			// Strings that parse as a date, a time or a date-time come back as DateOnly, TimeOnly
			// and DateTime, and other text stays a string.
			Assert.Equal(new DateOnly(2024, 1, 31), v_objeto["f"]);
			Assert.Equal(new TimeOnly(8, 5), v_objeto["h"]);
			Assert.Equal(new DateTime(2024, 1, 31, 8, 5, 0), v_objeto["fh"]);
			Assert.Equal("hola", v_objeto["t"]);
			Assert.Equal(true, v_objeto["b"]);
			Assert.Null(v_objeto["n"]);
			Assert.Equal(1, ((IDictionary<string, object>)v_objeto["o"])["x"]);
			// A JSON array comes back as object[] that keeps mixed element types, here int and
			// string.
			Assert.Equal(new object[] { 1, "dos" }, v_objeto["a"]);

			// A repeated key is rejected with JsonException instead of the last value winning.
			Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<dynamic>("""{"a":1,"a":2}""", v_opciones));
		}

		[Fact]
		public void ConversorDynamicEscribeObjetosListasDiccionariosEnumeradosYSecretos()
		{
			// The sample mixes an anonymous type, a list, a dictionary, two enums, a secret, an
			// offset date and a plain class, so every written shape is checked in one string.
			var v_opciones = Opciones(new ConversorDynamic(), new ConversorSecreto(), new System.Text.Json.Serialization.JsonMicrosoftDateTimeOffsetConverter());
			dynamic v_valor = new
			{
				n = 1,
				l = new List<object> { "x", 2.5 },
				d = new Dictionary<string, object> { ["k"] = true },
				op = TipoDeOperacion.Move,
				e = Permisos.Escribir,
				s = (Secreto)"clave",
				t = new DateTimeOffset(2024, 1, 31, 8, 5, 0, TimeSpan.Zero),
				c = new Direccion { Calle = "Sol", Numero = 2 }
			};

			// In the expected text, the operation kind is written as "move", Permisos.Escribir has
			// no converter and is written as its number 2, the secret becomes the mask, and
			// Direccion keeps its declared property names.
			Assert.Equal("""{"n":1,"l":["x",2.5],"d":{"k":true},"op":"move","e":2,"s":"**********","t":"\/Date(1706688300000+0000)\/","c":{"Calle":"Sol","Numero":2}}""", JsonSerializer.Serialize<dynamic>(v_valor, v_opciones));
		}

		[Fact]
		public void ConversorSecretoLeeElTextoYEscribeLaMascara()
		{
			var v_opciones = Opciones(new ConversorSecreto());
			// Reading wraps the plain JSON string, and the explicit cast gets it back, but writing
			// puts out the mask and not "abc".
			var v_secreto = JsonSerializer.Deserialize<Secreto>("\"abc\"", v_opciones);

			Assert.Equal("abc", (string)v_secreto);
			Assert.Equal("\"**********\"", JsonSerializer.Serialize(v_secreto, v_opciones));
		}

		[Fact]
		public void ConversoresDeFechas()
		{
			var v_fecha = new DateTime(2024, 1, 31, 8, 5, 0);
			// ConversorDate writes only the date part and, when reading, drops the time, so 08:05
			// becomes midnight.
			Assert.Equal("\"2024-01-31\"", JsonSerializer.Serialize(v_fecha, Opciones(new ConversorDate())));
			Assert.Equal(v_fecha.Date, JsonSerializer.Deserialize<DateTime>("\"2024-01-31T08:05:00\"", Opciones(new ConversorDate())));
			// ConversorDateTime uses its format string both ways: "dd/MM/yyyy" reads "05/01/2024"
			// as 5 January, not 1 May.
			Assert.Equal("\"20240131 0805\"", JsonSerializer.Serialize(v_fecha, Opciones(new ConversorDateTime("yyyyMMdd HHmm"))));
			Assert.Equal(new DateTime(2024, 1, 5), JsonSerializer.Deserialize<DateTime>("\"05/01/2024\"", Opciones(new ConversorDateTime("dd/MM/yyyy"))));
		}

		[Fact]
		public void ConversorTypeEscribeElEsquemaDeUnaClase()
		{
			// The schema is made by serializing the Type object itself and is parsed back so it
			// can be walked.
			var v_esquema = JsonDocument.Parse(JsonSerializer.Serialize(typeof(Ficha), Opciones(new ConversorType()))).RootElement;

			Assert.Equal("https://json-schema.org/draft/2020-12/schema", v_esquema.GetProperty("$schema").GetString());
			// A class schema sits first in a oneOf, and only the [Required] Nombre is listed in
			// required.
			var v_objeto = v_esquema.GetProperty("oneOf")[0];
			Assert.Equal("object", v_objeto.GetProperty("type").GetString());
			Assert.Equal(new[] { "Nombre" }, v_objeto.GetProperty("required").EnumerateArray().Select(e => e.GetString()));
			var v_propiedades = v_objeto.GetProperty("properties");
			Assert.Equal("string", v_propiedades.GetProperty("Nombre").GetProperty("type").GetString());
			// Nullable members such as arrays and int? get a oneOf whose second entry is type
			// "null".
			var v_numeros = v_propiedades.GetProperty("Numeros").GetProperty("oneOf");
			Assert.Equal("array", v_numeros[0].GetProperty("type").GetString());
			Assert.Equal("integer", v_numeros[0].GetProperty("items").GetProperty("type").GetString());
			Assert.Equal("null", v_numeros[1].GetProperty("type").GetString());
			var v_edad = v_propiedades.GetProperty("Edad").GetProperty("oneOf");
			Assert.Equal(("integer", "null"), (v_edad[0].GetProperty("type").GetString(), v_edad[1].GetProperty("type").GetString()));
			// Guid gets an empty schema {}.
			Assert.Equal("{}", v_propiedades.GetProperty("Codigo").GetRawText());
			Assert.Equal("integer", v_propiedades.GetProperty("Pesos").GetProperty("oneOf")[0].GetProperty("items").GetProperty("type").GetString());
			// A Ficha inside Ficha.Hijas is cut to a bare object schema rather than expanded
			// again.
			Assert.Equal("""{"type":"object"}""", v_propiedades.GetProperty("Hijas").GetProperty("oneOf")[0].GetProperty("items").GetProperty("oneOf")[0].GetRawText());
			// The static field Vacia is not a property and must not be listed.
			Assert.False(v_propiedades.TryGetProperty("Vacia", out _));
		}

		[Fact]
		public void ConversorTypeEscribeEnumeradosYLimitesNumericos()
		{
			var v_opciones = Opciones(new ConversorType());
			var v_enum = JsonDocument.Parse(JsonSerializer.Serialize(typeof(Especie), v_opciones)).RootElement.GetProperty("oneOf");
			// Names come first, with the EnumMember value "can" in place of Perro, then the
			// numbers 0, 1 and 2.
			Assert.Equal(new[] { "can", "Gato", "Pez" }, v_enum[0].GetProperty("enum").EnumerateArray().Select(e => e.GetString()));
			Assert.Equal(new[] { 0, 1, 2 }, v_enum[1].GetProperty("enum").EnumerateArray().Select(e => e.GetInt32()));

			var v_byte = JsonDocument.Parse(JsonSerializer.Serialize(typeof(byte), v_opciones)).RootElement;
			Assert.Equal(("integer", 0, 255), (v_byte.GetProperty("type").GetString(), v_byte.GetProperty("minimum").GetInt32(), v_byte.GetProperty("maximum").GetInt32()));

			var v_flags = JsonDocument.Parse(JsonSerializer.Serialize(typeof(Banderas), v_opciones)).RootElement.GetProperty("oneOf")[1];
			// For a Flags enum the range runs from 0 to 7, the sum 1+2+4, and the description
			// lists each value as "4: Cuatro".
			Assert.Equal((0, 7), (v_flags.GetProperty("minimum").GetInt32(), v_flags.GetProperty("maximum").GetInt32()));
			Assert.Contains("4: Cuatro", v_flags.GetProperty("description").GetString());
		}
	}
}
