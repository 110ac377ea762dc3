using System;
using System.Linq;


namespace Dalrazo.Jsons.Modelos
{
	/// <summary>
	/// Apunta a una ruta json relativa a un objeto json
	/// </summary>
	public struct RutaJsonRelativa
	{
		/// <summary>
		/// Pasos que hay que alejarse de la ruta de referencia
		/// </summary>
		public int Pasos { get; private set; }
		
		/// <summary>
		/// Ruta de referencia
		/// </summary>
		public RutaJson RutaDeReferencia { get; private set; }
		
		private RutaJsonRelativa(int p_pasos, RutaJson p_ruta)
		{
			Pasos = p_pasos;
			RutaDeReferencia = p_ruta;
		}
		
		/// <summary>
		/// Devuelve la referencia a la ruta dada por los Pasos relativa a la ruta del argumento
		/// </summary>
		/// <param name="p_ruta">Ruta para la que se desea obtener la recursividad</param>
		/// <returns>RutaJson a los valores dentro de ref(p_ruta)</returns>
		public RutaJson Evalua(RutaJson p_ruta)
		{
			// Drops the last Pasos segments of the reference and appends the given path; for
			// example, reference a/b/c with Pasos 1 and path d gives a/b/d.
			var v_rutas = RutaDeReferencia.Segmentos.Take(RutaDeReferencia.Segmentos.Length - Pasos).Concat(p_ruta.Segmentos).ToArray();
			return new RutaJson(v_rutas);
		}

		/// <summary>
		/// Sobrecarga de Evalua
		/// </summary>
		/// <param name="p_ruta">Ruta de la que se desea obtener una referencia recursiva relativa a la referencia</param>
		/// <returns>RutaJson a los valores dentro de ref(p_ruta)</returns>
		public RutaJson Evalua(string p_ruta)
		{
			return Evalua(new RutaJson(p_ruta));
		}

		/// <summary>
		/// Obtiene la referencia recursiva para check
		/// </summary>
		/// <returns>RutaJson a los valores dentro de ref()</returns>
		public RutaJson Evalua()
		{
			return Evalua(RutaJson.Vacia);
		}
		
		/// <summary>
		/// Obtiene el valor de la clave padre de ref
		/// </summary>
		/// <returns>ref.cliente.cuenta = ref(cliente.cuenta) = cuenta</returns>
		public object EvaluaClave()
		{
			// Uses the last segment left after stepping up Pasos; if that leaves no segments, Last
			// throws.
			var v_padre = RutaDeReferencia.Segmentos.Take(RutaDeReferencia.Segmentos.Length - Pasos).Last();
			switch (v_padre)
			{
				case int v_posicion:
					return v_posicion;
				case string v_nombre:
					return v_nombre;
				default:
					throw new InvalidOperationException($"{v_padre} debe ser un índice o un nombre de propiedad");
			}
		}
		
		
		/// <summary>
		/// Crea una ruta json relativa a partir de la cantidad de pasos hacia arriba y la ruta de referencia. Para esta expresión ref(p_pasos, p_ruta)
		/// </summary>
		/// <param name="p_pasos">Pasos de búsqueda hacia arriba</param>
		/// <param name="p_ruta">Ruta json de referencia</param>
		/// <returns>Ruta Json relativa</returns>
		public static RutaJsonRelativa Crea(int p_pasos, RutaJson p_ruta)
		{
			return new RutaJsonRelativa(p_pasos, p_ruta);
		}

		/// <summary>
		/// Crea una ruta json relativa a partir de la cantidad de pasos hacia arriba y la ruta de referencia. ref(p_pasos, p_ruta)
		/// </summary>
		/// <param name="p_pasos">Pasos de búsqueda hacia arriba</param>
		/// <param name="p_ruta">Ruta json de referencia</param>
		/// <returns>Ruta Json relativa</returns>
		public static RutaJsonRelativa Crea(int p_pasos, string p_ruta)
		{
			return new RutaJsonRelativa(p_pasos, new RutaJson(p_ruta));
		}
		
		/// <summary>
		/// Recibe una expresión de la forma ref.cuenta y devuelve la referencia relativa a ref
		/// </summary>
		/// <param name="p_rutaRelativa">ref(0, cuenta)</param>
		/// <returns>Ruta relativa que apunta igual que la referencia</returns>
		public static RutaJsonRelativa Crea(string p_rutaRelativa)
		{
			if (p_rutaRelativa == null)
			{
				throw new ArgumentNullException("p_rutaRelativa");
			}

			var v_texto = p_rutaRelativa.AsSpan();
			int v_indiceActual = 0;
			int v_pasos = 0;
			// Reads the leading decimal digits as the step count; for example, "2/x" gives 2 steps
			// and the path "/x".
			while (v_indiceActual < v_texto.Length && Char.IsDigit(v_texto[v_indiceActual]))
			{
				// Subtracts the character code of '0' to get each digit's value.
				v_pasos = (v_pasos * 10) + (v_texto[v_indiceActual] - '0');
				v_indiceActual += 1;
			}
			
			// At least one digit is required, so a path without a leading number is rejected.
			if (v_indiceActual == 0)
			{
				throw new System.ArgumentException("Una ruta relativa debe empezar por un número entero positivo");
			}
			
			if (v_indiceActual == v_texto.Length)
			{
				// A string made only of digits keeps the empty reference path.
				return new RutaJsonRelativa(v_pasos, RutaJson.Vacia);
			}
			var v_ruta = new RutaJson(v_texto[v_indiceActual..].ToString());
			return new RutaJsonRelativa(v_pasos, v_ruta);
		}
	}
}
