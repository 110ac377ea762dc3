using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dalrazo.Jsons.Modelos
{
    /// <summary>
    ///     Una ruta json
    /// </summary>
    /// <param name="p_ruta">
    ///  La ruta en cuestión (vacía, o empezar por /, con los segmentos separados por /)
    /// </param>
    public struct RutaJson : IEquatable<RutaJson>
    {
        /// <summary>
        ///     La ruta vacía, es decir, la que devolvería la evaluación completa de una consulta json
        /// </summary>
        public static readonly RutaJson Vacia = new("");

        private readonly string ruta;

        public object[] Segmentos { get; private set; }

        public RutaJson(string p_ruta)
        {
            p_ruta ??= "";
            if (!string.IsNullOrEmpty(p_ruta) && !p_ruta.StartsWith('/'))
            {
                throw new ArgumentNullException(nameof(p_ruta), "Una ruta debe ser vacía o empezar por /");
            }

            ruta = p_ruta;
            if (p_ruta.StartsWith('/'))
            {
                var v_posicionesDeSegmentos = new List<(int, int)>();
                var v_inicio = 1;
                var v_barra = p_ruta.IndexOf('/', v_inicio);
                while (v_barra >= v_inicio)
                {
                    v_posicionesDeSegmentos.Add((v_inicio, v_barra - 1));
                    v_inicio = v_barra + 1;
                    v_barra = p_ruta.IndexOf('/', v_barra + 1);
                }

                if (v_barra == -1)
                {
                    v_posicionesDeSegmentos.Add((v_inicio, p_ruta.Length - 1));
                }

                // Each piece between slashes becomes a segment, and pieces that int.TryParse
                // accepts become int indices while the rest stay property-name strings. For
                // example, "/a/3/b" gives ["a", 3, "b"]. A trailing slash adds an empty-string
                // segment.
                Segmentos = v_posicionesDeSegmentos.Select(p_segmento => p_ruta.Substring(p_segmento.Item1, p_segmento.Item2 - p_segmento.Item1 + 1))
                 .Select(p_segmento =>
                  {
                      if (!int.TryParse(p_segmento, out var v_indice))
                      {
                          return (object)p_segmento;
                      }

                      return v_indice;
                  })
                 .ToArray();

                return;
            }

            Segmentos = Array.Empty<object>();
        }

        public RutaJson(params object[] p_segmentos)
        {
            ruta = "/" + string.Join('/', p_segmentos);
            // The array is copied, so later changes to the caller's array do not alter this path.
            // The stored text is the segments joined by '/', and that text is what equality
            // compares.
            Segmentos = p_segmentos.ToArray();
        }

        public RutaJsonRelativa Relativa(int p_pasos) => RutaJsonRelativa.Crea(p_pasos, this);

        public override string ToString() => ruta;

        public object this[int p_indice] => Segmentos[p_indice];

        public Type DameTipo(object p_modelo)
        {
            object? v_resultado = p_modelo;
            var v_tipo = v_resultado.GetType();
            foreach (var v_segmento in Segmentos)
            {
                // Once a value is null, the remaining segments are not checked and the last known
                // type is returned.
                if (v_resultado == null)
                {
                    break;
                }

                // Reference-type arrays such as string[] also match object[], but value-type
                // arrays such as int[] do not, so they are treated as objects.
                if (v_resultado is object[] v_array)
                {
                    if (v_segmento is int v_indice)
                    {
                        // The declared element type is recorded before the bounds check. An index
                        // past the end still yields the element type, and the loop then stops
                        // because the value becomes null.
                        v_tipo = v_array.GetType().GetElementType();
                        if (v_indice < v_array.Length)
                        {
                            v_resultado = v_array[v_indice];
                        }
                        else
                        {
                            v_resultado = null;
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException($"{v_segmento} no es un índice válido");
                    }
                }
                else
                {
                    if (v_segmento is string v_nombreDePropiedad)
                    {
                        // The lookup uses the declared type from the previous step, not the
                        // runtime type. A property that exists only on a derived runtime type is
                        // not found here.
                        var v_propiedad = v_tipo.GetProperty(v_nombreDePropiedad, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                        if (v_propiedad == null)
                        {
                            throw new InvalidOperationException($"{v_segmento} no es un nombre de propiedad válido");
                        }

                        v_resultado = v_propiedad.GetValue(v_resultado);
                        v_tipo = v_propiedad.PropertyType;
                    }
                    else
                    {
                        throw new InvalidOperationException($"{v_segmento} debe ser un índice o un nombre de propiedad");
                    }
                }
            }

            return v_tipo;
        }

        public object DameValor(object p_modelo)
        {
            object? v_resultado = p_modelo;
            foreach (var v_segmento in Segmentos)
            {
                // A null along the path stops the walk and returns null instead of throwing.
                if (v_resultado == null)
                {
                    break;
                }

                if (v_resultado is object[] v_array)
                {
                    if (v_segmento is int v_indice)
                    {
                        // An index out of range throws here, unlike DameTipo.
                        v_resultado = v_array[v_indice];
                    }
                    else
                    {
                        throw new InvalidOperationException($"{v_segmento} no es un índice válido");
                    }
                }
                else
                {
                    if (v_segmento is string v_nombreDePropiedad)
                    {
                        var v_propiedad = v_resultado.GetType().GetProperty(v_nombreDePropiedad, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                        if (v_propiedad == null)
                        {
                            throw new InvalidOperationException($"{v_segmento} no es un nombre de propiedad válido");
                        }

                        v_resultado = v_propiedad.GetValue(v_resultado);
                    }
                    else
                    {
                        throw new InvalidOperationException($"{v_segmento} debe ser un índice o un nombre de propiedad");
                    }
                }
            }

            return v_resultado;
        }

        /// <summary>
        /// Removal stores null at the target. An array element is nulled, and the array keeps its
        /// length.
        /// </summary>
        public object EliminaValor(object p_modelo) => ActualizaValor(p_modelo, null, DameActualizador);

        public object CreaValor(object p_modelo, object p_nuevoValor) => ActualizaValor(p_modelo, p_nuevoValor, DameActualizador);

        public object ActualizaValor(object p_modelo, object p_nuevoValor, Func<object, object, Func<object, object>, (Func<object, object>, object)> p_dameActualizador)
        {
            // Nótese que DameActualizador devuelve una función que construye un nuevo objeto,
            // donde se encuentra el segmento dado

            // Este método actualiza el valor del segmento de la ruta que hemos ido pasando
            if (Segmentos.Any())
            {
                // The actualizers are chained from root to leaf. Each one holds the current value
                // at its segment and a constructor that clones its container with a new value,
                // then passes that clone to the previous constructor. For /a/2 on model m, calling
                // the last constructor with x builds a clone of m.a with [2] = x. That clone
                // becomes the new a of a clone of m. Only containers on the path are cloned, and
                // the original is never written.
                var v_activador = p_dameActualizador(p_modelo, Segmentos.First(), p => p);
                return Segmentos.Skip(1)
                 .Aggregate(v_activador,
                      (p_activador, p_segmento) =>
                      {
                          var (v_constructor, v_valor) = p_activador;
                          return p_dameActualizador(v_valor, p_segmento, v_constructor);
                      })
                 .Item1(p_nuevoValor);
            }

            // With no segments (Vacia), the new value replaces the whole model.
            return p_nuevoValor;
        }

        public static object DameValor(object p_modelo, string p_ruta) => new RutaJson(p_ruta).DameValor(p_modelo);

        public static object ActualizaValor(object p_modelo, string p_ruta, object p_nuevoValor)
        {
            var v_ruta = new RutaJson(p_ruta);
            return v_ruta.ActualizaValor(p_modelo, p_nuevoValor, DameActualizador);
        }

        public static object EliminaValor(object p_modelo, string p_ruta) => new RutaJson(p_ruta).EliminaValor(p_modelo);

        public static object CreaValor(object p_modelo, string p_ruta, object p_valor) => new RutaJson(p_ruta).CreaValor(p_modelo, p_valor);

        public static object InsertaValor(object p_modelo, string p_ruta, object p_valor)
        {
            var v_ruta = new RutaJson(p_ruta);
            // Only the last segment inserts; the segments before it update in place the element
            // they pass through.
            var v_segmentosPendientes = v_ruta.Segmentos.Length;
            return v_ruta.ActualizaValor(p_modelo, p_valor, (p_objeto, p_segmento, p_enlace) => --v_segmentosPendientes == 0
                ? DameActualizadorQueInserteValor(p_objeto, p_segmento, p_enlace)
                : DameActualizador(p_objeto, p_segmento, p_enlace));
        }

        public bool Equals(RutaJson p_otra) => string.Equals(ruta,
            p_otra.ruta,
            StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object? p_obj)
        {
            if (p_obj == null || GetType() != p_obj.GetType())
            {
                return false;
            }

            var v_otro = (RutaJson)p_obj;
            return Equals(v_otro);
        }

        /// <summary>
        /// The ordinal case-insensitive hash keeps paths that differ only in case on the same hash,
        /// matching the case-insensitive Equals.
        /// </summary>
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ruta);

        public static bool operator ==(RutaJson p_primera, RutaJson p_segunda) => p_primera.Equals(p_segunda);

        public static bool operator !=(RutaJson p_primera, RutaJson p_segunda) => !(p_primera == p_segunda);

        //Para el f actualizador hay un segmento int (indice de array) o string (nombre de propiedad)
        //Un actualizador es un par con:
        //El p_objeto con el valor actual dado
        //(en el segundo elemento de la tupla)
        // Un f constructor que dado un valor v clona y actualiza con v el objeto dado y lo pasa a p_enlace
        //(en el primer elemento de la tupla, para componer al enlazar con p_enlace)
        private static (Func<object?, object>, object?) DameActualizador(
            object p_objeto,
            object p_segmento,
            Func<object?, object> p_enlace)
        {
            if (p_segmento is int v_indice)
            {
                // Intermediate values must be non-null. A null container fails either here or when
                // its type is read.
                return p_objeto is not object[] v_array
                    ? throw new ArgumentException($"{v_indice} es un indice pero {nameof(p_objeto)} no es un array", nameof(p_objeto))
                    : DameActualizadorParaElementoDeArray(p_objeto,
                        v_indice,
                        p_enlace,
                        v_array);
            }

            if (p_segmento is string v_nombreDePropiedad)
            {
                return DameActualizadorParaPropiedad(p_objeto,
                    v_nombreDePropiedad,
                    p_enlace);
            }

            throw new ArgumentException($"{p_segmento} no es un segmento válido", nameof(p_segmento));
        }

        // Idem anterior, pero trabajando ya con el elemento de array dado
        private static (Func<object?, object>, object?) DameActualizadorParaElementoDeArray(object p_objeto,
            int p_indice,
            Func<object?, object> p_enlace,
            object[] p_array)
        {
            var v_tipo = p_objeto.GetType();
            object? v_valor = p_array[p_indice];
            return (p_valor => p_enlace(ClonaYActualiza(p_array,
                v_tipo,
                p_indice,
                p_valor)), v_valor);
        }

        // Idem anterior, pero trabajando ya con la propiedad dada
        private static (Func<object?, object>, object?) DameActualizadorParaPropiedad(object p_objeto,
            string p_nombreDePropiedad,
            Func<object?, object> p_enlace)
        {
            var v_tipo = p_objeto.GetType();
            var v_propiedad = v_tipo.GetProperty(p_nombreDePropiedad, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            if (v_propiedad == null)
            {
                throw new NotSupportedException(p_nombreDePropiedad + " no es un nombre de propiedad válido");
            }

            // The current value is read before cloning so the next segment can descend into it.
            object? v_valor = v_propiedad.GetValue(p_objeto);

            return (p_valor => p_enlace(ClonaYActualiza(p_objeto,
                v_tipo,
                v_propiedad,
                p_valor)), v_valor);
        }

        //Para el f actualizador hay un segmento int (indice de array) o string (nombre de propiedad)
        //Un actualizador es un par con:
        //El p_objeto con el valor actual dado
        //(en el segundo elemento de la tupla)
        // Un f constructor que dado un valor v clona y actualiza con v el objeto dado y lo pasa a p_enlace
        //(en el primer elemento de la tupla, para componer al enlazar con p_enlace)
        private static (Func<object?, object>, object?) DameActualizadorQueInserteValor(object? p_objeto, object p_segmento, Func<object?, object> p_enlace)
        {
            if (p_segmento is int v_indice)
            {
                return p_objeto is object[] v_array
                    ? DameActualizadorParaElementoDeArrayQueInserteValor(p_objeto,
                        v_indice,
                        p_enlace,
                        v_array)
                    : throw new ArgumentException($"{v_indice} es un indice pero {nameof(p_objeto)} no es un array", nameof(p_objeto));
            }

            if (p_segmento is string v_nombreDePropiedad)
            {
                return DameActualizadorParaPropiedad(p_objeto,
                    v_nombreDePropiedad,
                    p_enlace);
            }

            throw new ArgumentException($"{p_segmento} no es un segmento válido", nameof(p_segmento));
        }

        // Idem anterior, pero trabajando ya con el elemento de array dado
        private static (Func<object?, object>, object?) DameActualizadorParaElementoDeArrayQueInserteValor(object p_objeto,
            int p_indice,
            Func<object?, object> p_enlace,
            object[] p_array)
        {
            var v_tipo = p_objeto.GetType();
            // The value is inserted at the index and the rest move one position to the right. It
            // is the last segment, so no value is reported for a further one.
            return (p_valor => p_enlace(ClonaEInserta(p_array,
                v_tipo,
                p_indice,
                p_valor)), null);
        }

        /// <summary>
        /// Crea un nuevo array con un elemento más y el valor dado insertado en el índice indicado
        /// </summary>
        /// <param name="p_tipo">El tipo del array, para obtener el correspondiente elemento de array</param>
        private static object ClonaEInserta(Array p_array, Type p_tipo, int p_indice, object? p_valor)
        {
            var v_tipoDeElemento = p_tipo.GetElementType();
            var v_longitud = p_array.Length;
            var v_res = Array.CreateInstance(v_tipoDeElemento, v_longitud + 1);
            // Elements before the index are copied in place, and the rest move up by one. For
            // example, [a,b,c] with index 1 gives [a,x,b,c]. With index equal to the length, x is
            // appended. An index larger than the length makes the second copy's count negative and
            // throws.
            Array.Copy(p_array, v_res, p_indice);
            Array.Copy(p_array, p_indice, v_res, p_indice + 1, v_longitud - p_indice);
            v_res.SetValue(p_valor, p_indice);
            return v_res;
        }

        private static Array ClonaYActualiza(Array p_array, Type p_tipo, int p_indice, object? p_nuevoValor)
        {
            var v_tipoDeElemento = p_tipo.GetElementType();
            var v_longitud = p_array.Length;
            var v_res = Array.CreateInstance(v_tipoDeElemento, v_longitud);
            // The new array is created with the runtime element type, so the new value must be
            // assignable to it.
            Array.Copy(p_array, v_res, v_longitud);
            v_res.SetValue(p_nuevoValor, p_indice);
            return v_res;
        }

        private static object ClonaYActualiza(object p_objeto, Type p_tipo, PropertyInfo p_propiedad, object? p_nuevoValor)
        {
            // Object.MemberwiseClone is protected, so it is reached through reflection. The clone
            // is shallow, and siblings off the path are shared with the original.
            var v_clon = p_tipo.GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(p_objeto, null);
            p_propiedad.SetValue(v_clon, p_nuevoValor);
            return v_clon;
        }
    }
}
