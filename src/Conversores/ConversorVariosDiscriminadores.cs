/*
 * Chooses the concrete type for a JSON object from two discriminator properties that share one
 * value type. Read takes each of the two names that is present, matched with exact casing, and
 * turns it into a (name, value) pair. It then looks for the table entry whose key holds exactly
 * those pairs in that order. If none matches it falls back to the default type, and with no
 * default it throws NotSupportedException. The value reader comes from ConversorPorDiscriminador
 * and is set once in the constructor.
 */
using Macross.Json.Extensions;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Dalrazo.Jsons.Conversores
{
    /// <summary>
    ///     Implementación de un convertidor <see cref="JsonConverter" /> que usa dos discriminadores para clasificar el tipo
    ///     existente.
    /// </summary>
    /// <typeparam name="T">El tipo o clase base del modelo de datos a tratar.</typeparam>
    /// <typeparam name="TDiscriminadores">La tupla de tipos de los valores de los discriminadores utilizados.</typeparam>
    public class ConversorVariosDiscriminadores<T, TDiscriminadores> : JsonConverter<T> where T : class
    {
        private readonly string discriminador1;

        private readonly string discriminador2;

        /// <summary>
        /// Each key lists (name, value) pairs in discriminator order, first then second. An object
        /// with only one of the two properties needs a key with just that pair, and an object with
        /// neither matches an empty key.
        /// </summary>
        private readonly IDictionary<(string, TDiscriminadores)[], Type> tiposPorValor;

        private readonly Type tipoPredeterminado;

        private readonly Func<JsonElement, object> dameValorDiscriminador;
        private readonly Dictionary<Type, Func<JsonElement, object>> valoresDiscriminadorPorTipo =
          new Dictionary<Type, Func<JsonElement, object>>
          {
              {typeof(string), p_discriminador => p_discriminador.GetString()}
          };

        public ConversorVariosDiscriminadores(string p_discriminador1,
                                                string p_discriminador2,
                                                IDictionary<(string, TDiscriminadores)[], Type> p_tiposPorValor,
                                                Type p_tipoPredeterminado)
        {
            this.discriminador1 = p_discriminador1;
            this.discriminador2 = p_discriminador2;
            this.tiposPorValor = p_tiposPorValor;
            this.tipoPredeterminado = p_tipoPredeterminado;
            // Throws NotImplementedException at construction for a value type that ObtenerDeValor
            // does not handle.
            this.dameValorDiscriminador = ConversorPorDiscriminador<T>.ObtenerDeValor<TDiscriminadores>();
        }

        /// <inheritdoc />
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if ( reader.TokenType == JsonTokenType.Null )
            {
                return null;
            }

            // The copy is consumed by parsing, leaving the original reader at the object's start
            // for the Deserialize calls below.
            Utf8JsonReader v_lectorCopiaAlDocumento = reader;
            using ( var v_documento = JsonDocument.ParseValue( ref v_lectorCopiaAlDocumento ) )
            {
                JsonElement v_objetoJson = v_documento.RootElement;

                (string, TDiscriminadores)[] v_discriminadores = new[]{(this.discriminador1, this.dameValorDiscriminador),
                                                                       (this.discriminador2, this.dameValorDiscriminador)}
                                                                .Where(p_par =>
                                                                       {
                                                                           string v_nombrePropiedad = p_par.Item1;
                                                                           // TryGetProperty compares names case-sensitively,
                                                                           // unlike the other converters, which ignore case. So
                                                                           // Tipo does not match a discriminator named tipo.
                                                                           return v_objetoJson.TryGetProperty( v_nombrePropiedad, out var v_propiedad );
                                                                       } )
                                                                .Select(p_par =>
                                                                        {
                                                                            string v_nombrePropiedad = p_par.Item1;
                                                                            // For enums, strings map by name and numbers by the
                                                                            // underlying integer type. A JSON kind the reader
                                                                            // cannot handle throws here rather than falling back
                                                                            // to the default type.
                                                                            TDiscriminadores v_valorDiscriminador = (TDiscriminadores)p_par.Item2( v_objetoJson.GetProperty( v_nombrePropiedad ) );
                                                                            return (v_nombrePropiedad, v_valorDiscriminador);
                                                                        } )
                                                                .ToArray();
                // The entry whose key holds the same (name, value) pairs, in the same order, as
                // those found.
                Type v_tipoEspecifico = this.tiposPorValor.FirstOrDefault( p_tipoPorValor => p_tipoPorValor.Key.SequenceEqual( v_discriminadores ) ).Value;
                // When no key matches, FirstOrDefault yields a default pair with a null Value,
                // which sends control on to the default type.
                if ( v_tipoEspecifico != null )
                {
                    return (T)JsonSerializer.Deserialize(ref reader, v_tipoEspecifico, options);
                }

                if ( this.tipoPredeterminado != null )
                {
                    return (T)JsonSerializer.Deserialize(ref reader, this.tipoPredeterminado, options);
                }

                throw new NotSupportedException( "No puede ser deserializado" );
            }
        }

        /// <inheritdoc />
        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            // Serializes with the runtime type, so the properties of the derived class are written
            // and not only those of T.
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}
