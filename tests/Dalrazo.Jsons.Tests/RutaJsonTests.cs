/*
 * Tests RutaJson, a pointer path split into text and integer segments, whose static helpers read a
 * value or return a changed copy. It also tests RutaJsonRelativa, which goes up a number of steps
 * from a reference path.
 */
using Dalrazo.Jsons.Modelos;
using Xunit;

namespace Dalrazo.Jsons.Tests
{
	public class RutaJsonTests
	{
		[Fact]
		public void LeeYEscribeCopiasPorRuta()
		{
			// Numeric segments become int.
			Assert.Equal(new object[] { "a", 3, "b" }, new RutaJson("/a/3/b").Segmentos);

			var v_cliente = new Cliente { Etiquetas = new[] { "uno", "dos" }, Direcciones = new[] { new Direccion { Calle = "Mayor", Numero = 1 } } };
			// Segment lookup ignores case.
			Assert.Equal("Mayor", RutaJson.DameValor(v_cliente, "/direcciones/0/calle"));
			Assert.Equal(typeof(int), new RutaJson("/Direcciones/0/Numero").DameTipo(v_cliente));

			var v_actualizado = (Cliente)RutaJson.ActualizaValor(v_cliente, "/Direcciones/0/Numero", 5);
			Assert.Equal(5, v_actualizado.Direcciones[0].Numero);
			Assert.Equal(new[] { "uno", "cero", "dos" }, ((Cliente)RutaJson.InsertaValor(v_cliente, "/Etiquetas/1", "cero")).Etiquetas);
			// Removing an array element sets it to null and keeps the length.
			Assert.Equal(new[] { "uno", null }, ((Cliente)RutaJson.EliminaValor(v_cliente, "/Etiquetas/1")).Etiquetas);
			// The original is unchanged, so each helper works on a copy.
			Assert.Equal(1, v_cliente.Direcciones[0].Numero);
			Assert.Equal(new[] { "uno", "dos" }, v_cliente.Etiquetas);

			// Equality ignores case.
			Assert.True(new RutaJson("/A/b") == new RutaJson("/a/B"));
			Assert.NotEqual(new RutaJson("/a/b"), new RutaJson("/a/c"));
		}

		[Fact]
		public void EvaluaRutasRelativas()
		{
			// One step up from "/a/b/c" gives "/a/b", which "/d" extends and whose last segment is
			// the key "b", or the int 2 when it is numeric.
			var v_relativa = RutaJsonRelativa.Crea(1, "/a/b/c");
			Assert.Equal("/a/b/d", v_relativa.Evalua("/d").ToString());
			Assert.Equal("b", v_relativa.EvaluaClave());
			Assert.Equal(2, RutaJsonRelativa.Crea(1, "/a/2/c").EvaluaClave());

			var v_deTexto = RutaJsonRelativa.Crea("2/x");
			Assert.Equal((2, new RutaJson("/x")), (v_deTexto.Pasos, v_deTexto.RutaDeReferencia));

			var v_soloNumero = RutaJsonRelativa.Crea("1");
			Assert.Equal(1, v_soloNumero.Pasos);
			Assert.Equal("/x", v_soloNumero.Evalua("/x").ToString());
		}

		[Fact]
		public void RechazaRutasMalFormadas()
		{
			// A path must start with "/", and a relative one must start with a number.
			Assert.ThrowsAny<ArgumentException>(() => new RutaJson("a/b"));
			Assert.Throws<ArgumentException>(() => RutaJsonRelativa.Crea("x/1"));
		}
	}
}
