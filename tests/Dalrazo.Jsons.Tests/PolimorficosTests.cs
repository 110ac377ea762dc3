/*
 * Tests the converters that pick a concrete Animal subclass while reading.
 * ConversorPorDiscriminador maps the value of one or two properties to a type, and
 * ConversorPorPropiedadesExistentes picks the type whose marker properties are present. The
 * helpers build each converter with fixed maps and an optional default type, under Web-default
 * options. A last test checks that each converter writes the runtime type's own members.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dalrazo.Jsons.Conversores;
using Xunit;

namespace Dalrazo.Jsons.Tests
{
	public class PolimorficosTests
	{
		private static JsonSerializerOptions Opciones(JsonConverter p_conversor) => new(JsonSerializerDefaults.Web) { Converters = { p_conversor } };

		/// <summary>
		/// The map has no entry for Especie.Pez, so that value is unknown unless a default type is
		/// given.
		/// </summary>
		private static JsonConverter PorEspecie(Type p_tipoPredeterminado = null) =>
			ConversorPorDiscriminador<Animal>.ParaDiscriminador("especie", new Dictionary<Especie, Type> { [Especie.Perro] = typeof(Perro), [Especie.Gato] = typeof(Gato) }, p_tipoPredeterminado);

		/// <summary>
		/// Each key is an array of (property, value) pairs, and the tests show that every pair must
		/// match for that type to be picked.
		/// </summary>
		private static JsonConverter PorEspecieYRaza(Type p_tipoPredeterminado = null) =>
			ConversorPorDiscriminador<Animal>.ParaDiscriminadores<string>("especie", "raza", new Dictionary<(string, string)[], Type>
			{
				[new[] { ("especie", "Gato"), ("raza", "siames") }] = typeof(Gato),
				[new[] { ("especie", "can") }] = typeof(Perro)
			}, p_tipoPredeterminado);

		private static JsonConverter PorUnaPropiedad() =>
			ConversorPorPropiedadesExistentes<Animal>.ParaUnaPropiedadeExistente(new Dictionary<string, Type> { ["raza"] = typeof(Perro), ["vidas"] = typeof(Gato) });

		private static JsonConverter PorVariasPropiedades() =>
			ConversorPorPropiedadesExistentes<Animal>.ParaVariasPropiedadesExistentes(new Dictionary<string[], Type> { [new[] { "raza", "nombre" }] = typeof(Perro), [new[] { "vidas" }] = typeof(Gato) });

		private static Animal Lee(string p_json, JsonConverter p_conversor) => JsonSerializer.Deserialize<Animal>(p_json, Opciones(p_conversor));

		[Fact]
		public void UnDiscriminadorEnumeradoPorValorNombreONumero()
		{
			// Perro is found by its EnumMember value "can", by its number 0, and by "Gato" under a
			// differently cased "Especie" property. Text that is no member raises
			// ArgumentException, not JsonException.
			Assert.Equal("Rex", Assert.IsType<Perro>(Lee("""{"especie":"can","nombre":"Rex"}""", PorEspecie())).Nombre);
			Assert.IsType<Gato>(Lee("""{"Especie":"Gato"}""", PorEspecie()));
			Assert.IsType<Perro>(Lee("""{"especie":0}""", PorEspecie()));
			Assert.Throws<ArgumentException>(() => Lee("""{"especie":"lobo"}""", PorEspecie()));
		}

		[Fact]
		public void UnDiscriminadorAusenteODesconocido()
		{
			// A missing discriminator, or one with no mapping such as "Pez", gives JsonException
			// unless a default type is set.
			Assert.Throws<JsonException>(() => Lee("""{"nombre":"Rex"}""", PorEspecie()));
			Assert.Throws<JsonException>(() => Lee("""{"especie":"Pez"}""", PorEspecie()));
			Assert.IsType<Gato>(Lee("""{"especie":"Pez"}""", PorEspecie(typeof(Gato))));
			// Maps can also be keyed by string or int, and a JSON null reads as null.
			Assert.IsType<Gato>(Lee("""{"tipo":"x"}""", ConversorPorDiscriminador<Animal>.ParaDiscriminador("tipo", new Dictionary<string, Type> { ["x"] = typeof(Gato) })));
			Assert.IsType<Gato>(Lee("""{"tipo":3}""", ConversorPorDiscriminador<Animal>.ParaDiscriminador("tipo", new Dictionary<int, Type> { [3] = typeof(Gato) })));
			Assert.Null(Lee("null", PorEspecie()));
		}

		[Fact]
		public void DosDiscriminadores()
		{
			var v_conversor = PorEspecieYRaza(typeof(Perro));

			Assert.IsType<Gato>(Lee("""{"especie":"Gato","raza":"siames"}""", v_conversor));
			Assert.IsType<Perro>(Lee("""{"especie":"can"}""", v_conversor));
			// "Gato" without "raza" does not satisfy the Gato key, so the default Perro is used.
			Assert.IsType<Perro>(Lee("""{"especie":"Gato"}""", v_conversor));
		}

		[Fact]
		public void PresenciaDePropiedades()
		{
			Assert.IsType<Perro>(Lee("""{"raza":"galgo"}""", PorUnaPropiedad()));
			// Property names match regardless of case ("Vidas").
			Assert.Equal(7, Assert.IsType<Gato>(Lee("""{"Vidas":7}""", PorUnaPropiedad())).Vidas);
			// The error message lists the candidate properties separated by commas.
			Assert.Contains("raza, vidas", Assert.Throws<JsonException>(() => Lee("""{"nombre":"Rex"}""", PorUnaPropiedad())).Message);

			// Every property in a group must be present, so "raza" without "nombre" fails, and the
			// message lists the groups in brackets.
			Assert.IsType<Perro>(Lee("""{"nombre":"Rex","raza":"galgo"}""", PorVariasPropiedades()));
			Assert.IsType<Gato>(Lee("""{"vidas":7}""", PorVariasPropiedades()));
			Assert.Contains("[raza, nombre], [vidas]", Assert.Throws<JsonException>(() => Lee("""{"raza":"galgo"}""", PorVariasPropiedades())).Message);
		}

		[Fact]
		public void EscribeElValorComoSuPropioTipo()
		{
			var v_perro = new Perro { Especie = Especie.Perro, Nombre = "Rex", Raza = "galgo" };
			// Although Serialize<Animal> declares the base type, each converter must write raza
			// and write especie as "can".
			foreach (var v_conversor in new[] { PorEspecie(), PorEspecieYRaza(), PorUnaPropiedad(), PorVariasPropiedades() })
			{
				var v_escrito = JsonDocument.Parse(JsonSerializer.Serialize<Animal>(v_perro, Opciones(v_conversor))).RootElement;
				Assert.Equal(("can", "Rex", "galgo"), (v_escrito.GetProperty("especie").GetString(), v_escrito.GetProperty("nombre").GetString(), v_escrito.GetProperty("raza").GetString()));
			}
		}
	}
}
