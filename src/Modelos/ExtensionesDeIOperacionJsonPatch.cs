using System.Collections.Generic;
using System.Text.Json;


namespace Dalrazo.Jsons.Modelos
{
	/// <summary>
	/// Contiene extensiones de operaciones de JsonPatch
	/// </summary>
	public static class ExtensionesDeIOperacionJsonPatch
	{
		/// <summary>
		/// Aplica un conjunto de operaciones para generar una nueva versión del modelo a partir de las operaciones JsonPatch
		/// </summary>
		/// <param name="p_modelo">Modelo de origen</param>
		/// <param name="p_opciones">Opciones de configuración de la deserialización</param>
		/// <returns>Modelo resultante de aplicar las operaciones</returns>
		public static TModelo Aplica<TModelo>(this IEnumerable<JsonPatchOperacion> p_operaciones, TModelo p_modelo, JsonSerializerOptions? p_opciones = null)
		{
			// Operations run in enumeration order over one running model, so each one sees the
			// result of the ones before it; a failed Test stops the loop partway through.
			TModelo v_nuevoModelo = p_modelo;
			
			foreach (var v_operacion in p_operaciones)
			{
				switch (v_operacion.Op)
				{
					case TipoDeOperacion.Test:
						RutaJson v_rutaDeTest = new RutaJson(v_operacion.Path);
						var v_valorActual = v_rutaDeTest.DameValor(v_nuevoModelo);
						// The expected value is converted to the target member's type before
						// comparing, so a value of a different runtime type can still match.
						var v_valorEsperado = CreaValor(v_rutaDeTest, v_nuevoModelo, v_operacion.Value, p_opciones);
						// The check fails when only the current value is null; a null current
						// value with a null expected value passes. Values that Equals tells apart,
						// such as two instances of a class, still match when they write the same JSON.
						if (v_valorActual == null && v_valorEsperado != null
							|| v_valorActual != null && !v_valorActual.Equals(v_valorEsperado)
								&& JsonSerializer.Serialize(v_valorActual, p_opciones) != JsonSerializer.Serialize(v_valorEsperado, p_opciones))
						{
							throw new System.ArgumentException($"El valor actual de '{v_operacion.Path}' no es el esperado para la operación patch");
						}
						break;
					case TipoDeOperacion.Add:
						var v_valorNuevo = CreaValor(new RutaJson(v_operacion.Path), v_nuevoModelo, v_operacion.Value, p_opciones);
						v_nuevoModelo = (TModelo)RutaJson.InsertaValor(v_nuevoModelo, v_operacion.Path, v_valorNuevo);
						break;
					case TipoDeOperacion.Remove:
						v_nuevoModelo = (TModelo)RutaJson.EliminaValor(v_nuevoModelo, v_operacion.Path);
						break;
					case TipoDeOperacion.Replace:
						var v_valorReplace = CreaValor(new RutaJson(v_operacion.Path), v_nuevoModelo, v_operacion.Value, p_opciones);
						v_nuevoModelo = (TModelo)RutaJson.ActualizaValor(v_nuevoModelo, v_operacion.Path, v_valorReplace);
						break;
					case TipoDeOperacion.Move:
						// Move reads the value at From, writes it to Path and only then removes
						// From, so the value is never lost between the two steps.
						RutaJson v_ruta = new RutaJson(v_operacion.From);
						var v_valorMove = v_ruta.DameValor(v_nuevoModelo);
						v_nuevoModelo = (TModelo)RutaJson.CreaValor(v_nuevoModelo, v_operacion.Path, v_valorMove);
						v_nuevoModelo = (TModelo)v_ruta.EliminaValor(v_nuevoModelo);
						break;
					case TipoDeOperacion.Copy:
						// Copy uses the same value instance taken from From without converting it,
						// unlike Add and Replace.
						var v_valorCopy = RutaJson.DameValor(v_nuevoModelo, v_operacion.From);
						v_nuevoModelo = (TModelo)RutaJson.CreaValor(v_nuevoModelo, v_operacion.Path, v_valorCopy);
						break;
					default:
						throw new System.NotSupportedException();
				}
			}

			return v_nuevoModelo;
		}

		/// <summary>
		/// Round-trips the value through JSON text so that a loosely typed Value becomes the
		/// declared type of the member at the path, using the caller's options in both directions.
		/// </summary>
		private static object? CreaValor(this RutaJson p_ruta, object p_modelo, object? p_valor, JsonSerializerOptions? p_opciones = null)
		{
			var v_tipo = p_ruta.DameTipo(p_modelo);
			return JsonSerializer.Deserialize(JsonSerializer.Serialize(p_valor, p_opciones), v_tipo, p_opciones);
		}
	}
}
