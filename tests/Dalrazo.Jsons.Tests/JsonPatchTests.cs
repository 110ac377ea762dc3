/*
 * Tests JSON Patch (RFC 6902) operations read from JSON or built with the JsonPatchOperacion
 * factories, and the Aplica, Extrae and ExtraeObjeto extensions over arrays of them. DameCliente
 * builds a fresh Cliente on every call, so a result can be checked against an untouched copy.
 * Operations run in the order given, and each one sees the changes made before it.
 */
using System.Text.Json;
using Dalrazo.Jsons.Modelos;
using Xunit;

namespace Dalrazo.Jsons.Tests
{
	public class JsonPatchTests
	{
		/// <summary>
		/// Options with Web defaults, shared for reading patches and passed to Aplica when the
		/// patch values are camelCase objects.
		/// </summary>
		private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

		/// <summary>
		/// Returns a new instance on each call, because the check that the original is untouched
		/// compares it with a second fresh copy.
		/// </summary>
		private static Cliente DameCliente() => new()
		{
			Nombre = "Ana",
			Notas = "nota",
			Telefono = "600",
			Etiquetas = new[] { "uno", "dos" },
			Direccion = new Direccion { Calle = "Mayor", Numero = 1 },
			Direcciones = new[] { new Direccion { Calle = "Mayor", Numero = 1 }, new Direccion { Calle = "Luna", Numero = 3 } }
		};

		private static JsonPatchOperacion[] Lee(string p_json) => JsonSerializer.Deserialize<JsonPatchOperacion[]>(p_json, Web);

		[Fact]
		public void LeeYEscribeLasSeisOperaciones()
		{
			var v_operaciones = Lee("""
				[{"op":"add","path":"/a","value":1},{"op":"remove","path":"/b"},{"op":"replace","path":"/c","value":"texto"},
				 {"op":"move","from":"/d","path":"/e"},{"op":"copy","from":"/f","path":"/g"},{"op":"test","path":"/h","value":true}]
				""");
			JsonPatchOperacion[] v_esperadas =
			{
				JsonPatchOperacion.Add("/a", 1), JsonPatchOperacion.Remove("/b"), JsonPatchOperacion.Replace("/c", "texto"),
				JsonPatchOperacion.Move("/d", "/e"), JsonPatchOperacion.Copy("/f", "/g"), JsonPatchOperacion.Test("/h", true)
			};
			// Equality compares the operation, its paths and its value, as the NotEqual check with
			// value 2 shows.
			Assert.Equal(v_esperadas, v_operaciones);
			Assert.NotEqual(JsonPatchOperacion.Add("/a", 2), v_operaciones[0]);

			var v_escrito = JsonDocument.Parse(JsonSerializer.Serialize(v_operaciones, Web)).RootElement;
			Assert.Equal(new[] { "add", "remove", "replace", "move", "copy", "test" }, v_escrito.EnumerateArray().Select(e => e.GetProperty("op").GetString()));
			Assert.Equal("texto", v_escrito[2].GetProperty("value").GetString());
			Assert.Equal("/d", v_escrito[3].GetProperty("from").GetString());
		}

		[Fact]
		public void AplicaUnParcheSinTocarElOriginal()
		{
			var v_original = DameCliente();
			// Both tests pass against the original, then "/etiquetas/2" equals the array length 2,
			// so "tres" is appended. Copy sets Alias to "uno", move takes Notas into Comentario,
			// and remove leaves Telefono null.
			var v_operaciones = Lee("""
				[{"op":"test","path":"/nombre","value":"Ana"},
				 {"op":"test","path":"/direccion","value":{"calle":"Mayor","numero":1}},
				 {"op":"replace","path":"/nombre","value":"Eva"},
				 {"op":"add","path":"/etiquetas/2","value":"tres"},
				 {"op":"copy","from":"/etiquetas/0","path":"/alias"},
				 {"op":"move","from":"/notas","path":"/comentario"},
				 {"op":"remove","path":"/telefono"},
				 {"op":"replace","path":"/direccion","value":{"calle":"Sol","numero":2}}]
				""");

			// Web options let camelCase values such as {"calle":"Sol"} bind to Direccion.
			var v_cliente = v_operaciones.Aplica(v_original, Web);

			Assert.Equal("Eva", v_cliente.Nombre);
			Assert.Equal(new[] { "uno", "dos", "tres" }, v_cliente.Etiquetas);
			Assert.Equal("uno", v_cliente.Alias);
			Assert.Null(v_cliente.Notas);
			Assert.Equal("nota", v_cliente.Comentario);
			Assert.Null(v_cliente.Telefono);
			Assert.Equal(("Sol", 2), (v_cliente.Direccion.Calle, v_cliente.Direccion.Numero));
			// Comparing the serialized text of the original with a fresh copy shows that the
			// arrays and the nested Direccion were not changed.
			Assert.Equal(JsonSerializer.Serialize(DameCliente()), JsonSerializer.Serialize(v_original));
		}

		[Fact]
		public void AddEnUnIndiceExistenteInsertaYDesplaza()
		{
			var v_original = DameCliente();

			// Add at an existing index inserts and shifts the rest: index 1 in ["uno","dos"] gives
			// ["uno","medio","dos"].
			var v_cliente = new[] { JsonPatchOperacion.Add("/Etiquetas/1", "medio") }.Aplica(v_original);
			Assert.Equal(new[] { "uno", "medio", "dos" }, v_cliente.Etiquetas);
			Assert.Equal(new[] { "uno", "dos" }, v_original.Etiquetas);

			// Add on an existing object member replaces it, and the original element still reads
			// "Luna".
			v_cliente = new[] { JsonPatchOperacion.Add("/Direcciones/1/Calle", "Sol") }.Aplica(v_original);
			Assert.Equal(new[] { "Mayor", "Sol" }, v_cliente.Direcciones.Select(d => d.Calle));
			Assert.Equal("Luna", v_original.Direcciones[1].Calle);
		}

		[Fact]
		public void UnTestFallidoDetieneElParche()
		{
			var v_operaciones = new[] { JsonPatchOperacion.Test("/Nombre", "Eva"), JsonPatchOperacion.Replace("/Nombre", "Luz") };
			// The first test fails because Nombre is "Ana", so the whole call throws
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => v_operaciones.Aplica(DameCliente()));
		}

		[Fact]
		public void ExtraeLoQueHaceUnParcheAUnMiembro()
		{
			var v_operaciones = new[] { JsonPatchOperacion.Test("/Nombre", "Ana"), JsonPatchOperacion.Replace("/nombre", "Eva") };
			// Extrae returns whether the member is touched, the value a test expects and the new
			// value, and it matches "/Nombre" with "/nombre" regardless of case. An untouched
			// member gives (false, null, null).
			Assert.Equal((true, "Ana", "Eva"), v_operaciones.Extrae<string>("/Nombre"));
			Assert.Equal((false, null, null), v_operaciones.Extrae<string>("/Alias"));

			// A replaced object is flattened into one entry per member, with the full path, the
			// member name, whether it can be updated, and the value.
			var v_objeto = new[] { JsonPatchOperacion.Replace("/Direccion", new Direccion { Calle = "Sol", Numero = 2 }) }.ExtraeObjeto("/Direccion");
			Assert.Equal(2, v_objeto.Length);
			Assert.Equal(("/Direccion/Calle", "Calle", true, "Sol"), (v_objeto[0].MiembroPadre, v_objeto[0].MiembroBuscado, v_objeto[0].SePuedeActualizar, (string)v_objeto[0].ValorActual));
			Assert.Equal(("Numero", 2), (v_objeto[1].MiembroBuscado, (int)v_objeto[1].ValorActual));

			// From JSON, the entries keep the JSON casing and list only the members present.
			var v_leido = Lee("""[{"op":"replace","path":"/direccion","value":{"calle":"Sol"}}]""").ExtraeObjeto("/direccion");
			Assert.Equal(("/direccion/calle", "calle", true, "Sol"), (v_leido[0].MiembroPadre, v_leido[0].MiembroBuscado, v_leido[0].SePuedeActualizar, (string)v_leido[0].ValorActual));
			// Remove gives one entry for the path itself, with an empty member name, and it cannot
			// be updated.
			var v_eliminado = new[] { JsonPatchOperacion.Remove("/Direccion") }.ExtraeObjeto("/Direccion");
			Assert.Equal(("/Direccion", "", false), (v_eliminado.Single().MiembroPadre, v_eliminado.Single().MiembroBuscado, v_eliminado.Single().SePuedeActualizar));

			var v_testTrasReplace = new[] { JsonPatchOperacion.Replace("/Nombre", "Eva"), JsonPatchOperacion.Test("/Nombre", "Eva") };
			// A test that follows a replace on the same path is not supported.
			Assert.Throws<NotSupportedException>(() => v_testTrasReplace.Extrae<string>("/Nombre"));
		}
	}
}
