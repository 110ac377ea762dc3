using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;


namespace Dalrazo.Jsons.Modelos
{
	/// <summary>
	/// Contiene utilidades para trabajar con JsonPatch
	/// </summary>
	public static class JsonPatch
	{
		/// <summary>
		/// Extrae las propiedades de una operación Replace
		/// </summary>
		/// <typeparam name="T">Tipo de las propiedades</typeparam>
		/// <param name="p_operaciones">Operaciones</param>
		/// <param name="p_miembro">Miembro para el que se desea extraer la operación</param>
		/// <returns>(SePuedeActualizar: true si hay una operación para el miembro para el que se pide Extrae, ValorPrevio: el valor anterior, ValorActual: el valor nuevo)</returns>
		public static (bool SePuedeActualizar, T? ValorPrevio, T? ValorActual) Extrae<T>(this JsonPatchOperacion[] p_operaciones, string p_miembro)
		{
			// Busca finds the first match and BuscaUltimo the last; paths are compared ignoring
			// case, while the operation type must match exactly.
			int Busca(JsonPatchOperacion[] p_operaciones, TipoDeOperacion p_op, string p_miembro)
			{
				return Array.FindIndex(p_operaciones, p_operacion => p_operacion.Op == p_op && String.Equals(p_miembro, p_operacion.Path, StringComparison.OrdinalIgnoreCase));
			}

			int BuscaUltimo(JsonPatchOperacion[] p_operaciones, TipoDeOperacion p_op, string p_miembro)
			{
				return Array.FindLastIndex(p_operaciones, p_operacion => p_operacion.Op == p_op && String.Equals(p_miembro, p_operacion.Path, StringComparison.OrdinalIgnoreCase));
			}

#pragma warning disable CS8653
			T? v_valorPrevio = default;
			T? v_valorActual = default;

			var v_indiceTest = Busca(p_operaciones, TipoDeOperacion.Test, p_miembro);
			if (v_indiceTest != -1)
			{
				v_valorPrevio = CastAT<T>(p_operaciones[v_indiceTest].Value);
			}

			var v_indiceReplace = BuscaUltimo(p_operaciones, TipoDeOperacion.Replace, p_miembro);
			// A Test that appears after the last Replace for the same member is not supported and
			// throws; a Test before it supplies the previous value.
			if (v_indiceReplace > -1 && v_indiceTest > v_indiceReplace)
			{
				throw new NotSupportedException();
			}
			if (v_indiceReplace != -1)
			{
				v_valorActual = CastAT<T>(p_operaciones[v_indiceReplace].Value);
			}

			// The first element is true only when a Replace exists; a Test alone still returns its
			// value as ValorPrevio.
			return (v_indiceReplace != -1, v_valorPrevio, v_valorActual);
#pragma warning restore CS8653
		}

		/// <summary>
		/// Extrae los parámetros de la operación para un objeto
		/// </summary>
		/// <param name="p_operaciones">Operaciones</param>
		/// <param name="p_miembro">Miembro a buscar</param>
		/// <returns>Miembros internos, Se puede actualizar, el valor anterior del campo, el valor actual del campo</returns>
		public static (string MiembroPadre, string MiembroBuscado, bool SePuedeActualizar, dynamic? ValorPrevio, dynamic? ValorActual)[] ExtraeObjeto(this JsonPatchOperacion[] p_operaciones, string p_miembro)
		{
			// Object values at the member itself are split into one operation per property, so
			// every child path can be reported on its own.
			var v_operaciones = AplanaOperaciones(p_operaciones, p_miembro).ToArray();

			return v_operaciones
				.Select(p_operacion => p_operacion.Path)
				.Distinct()
				.SelectMany(p_miembroDeOperacion => ObtenMiembros(p_miembro, p_miembroDeOperacion, v_operaciones))
				.ToArray();

			IEnumerable<JsonPatchOperacion> AplanaOperaciones(IEnumerable<JsonPatchOperacion> p_operaciones, string p_miembro)
			{
				return p_operaciones.SelectMany(p_operacion => AplanaOperacion(p_operacion, p_miembro));
			}
		}

		/// <summary>
		/// Returns default for null, passes the value through unchanged when T is object, and
		/// otherwise converts with Convert.ChangeType, using the underlying type when T is
		/// nullable.
		/// </summary>
		internal static T? CastAT<T>(object? p_valor)
		{
			if (p_valor == null)
			{
				return default(T);
			}
			if (typeof(T) == typeof(Object))
			{
				return (T)p_valor;
			}

			Type? v_tipoNullable = Nullable.GetUnderlyingType(typeof(T));
			if (v_tipoNullable != null)
			{
				return (T)Convert.ChangeType(p_valor, v_tipoNullable);
			}
			else
			{
				return (T)Convert.ChangeType(p_valor, typeof(T));
			}
		}

		internal static IEnumerable<JsonPatchOperacion> AplanaOperacion(JsonPatchOperacion p_operacion, string p_miembro)
		{
			// Compares paths exactly and with case, unlike Extrae; only a path below the member
			// (member plus "/") is kept unchanged.
			if (p_operacion.Path == p_miembro)
			{
				// A null Value, as in Remove, is reported on the member itself. An object read from
				// JSON gives its entries; any other value gives the public properties of its type.
				if (p_operacion.Value == null)
				{
					return new[] { p_operacion };
				}
				if ((object)p_operacion.Value is IDictionary<string, object?> v_entradas)
				{
					return v_entradas.Select(p_entrada => new JsonPatchOperacion(p_operacion.Op, $"{p_miembro}/{p_entrada.Key}", p_entrada.Value, null));
				}
				return ((object)p_operacion.Value!).GetType().GetProperties().Select(p_propiedad =>
				{
					return new JsonPatchOperacion(p_operacion.Op, $"{p_miembro}/{p_propiedad.Name}", p_propiedad.GetValue(p_operacion.Value), null);
				});
			}
			else if (p_operacion.Path.StartsWith(p_miembro + "/"))
			{
				return new[] { p_operacion };
			}
			else
			{
				return Enumerable.Empty<JsonPatchOperacion>();
			}
		}

		internal static IEnumerable<(string MiembroPadre, string MiembroBuscado, bool SePuedeActualizar, dynamic? ValorPrevio, dynamic? ValorActual)> ObtenMiembros(string p_miembroBuscado, string p_miembro, JsonPatchOperacion[] p_operaciones)
		{
			var v_extraccion = p_operaciones.Extrae<dynamic?>(p_miembro);

			// Removes the member prefix and its "/" from the child path; for example, "/a" and
			// "/a/b" give "b", and "/a" and "/a" give "".
			yield return (p_miembro, p_miembro.Substring(Math.Min(p_miembroBuscado.Length + 1, p_miembro.Length)), v_extraccion.SePuedeActualizar, v_extraccion.ValorPrevio, v_extraccion.ValorActual);
		}
	}
}
