/*
 * Picks the concrete type for a JSON object by checking which groups of property names it
 * contains. The first table entry whose names are all present, compared ignoring case, wins. If no
 * entry matches, the default type is used, and with no default either a JsonException listing
 * every group is thrown. Writing serializes the value with its runtime type.
 */
using Macross.Json.Extensions;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalrazo.Jsons.Conversores
{
    /// <summary>
    ///     Implementación de un convertidor <see cref="JsonConverter" /> que usa el nombre de las propiedades existentes para
    ///     clasificar el tipo existente.
    /// </summary>
    /// <typeparam name="T">El tipo o clase base del modelo de datos a tratar.</typeparam>
    public class ConversorPorVariasPropiedadesExistentes<T> : JsonConverter<T> where T : class
    {
        /// <summary>
        /// Entries are tried in the dictionary's enumeration order. With ["a"] → A listed before
        /// ["a", "b"] → B, an object holding both a and b becomes A.
        /// </summary>
        private readonly IDictionary<string[], Type> tiposPorValor;

        private readonly Type tipoPredeterminado;

        public ConversorPorVariasPropiedadesExistentes(IDictionary<string[], Type> p_tiposPorValor, Type p_tipoPredeterminado)
        {
            this.tiposPorValor = p_tiposPorValor;
            this.tipoPredeterminado = p_tipoPredeterminado;
        }

        /// <inheritdoc />
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if ( reader.TokenType == JsonTokenType.Null )
            {
                return null;
            }

            // Utf8JsonReader is a struct, so parsing a copy leaves the original positioned at the
            // object's start for the final Deserialize call.
            Utf8JsonReader v_lectorCopiaAlDocumento = reader;
            using ( var v_documento = JsonDocument.ParseValue( ref v_lectorCopiaAlDocumento ) )
            {
                JsonElement v_objetoJson = v_documento.RootElement;

                Type v_tipoTemporal = this.tipoPredeterminado;
                foreach ( var v_tipoPorValor in this.tiposPorValor )
                {
                    bool v_continuar = true;
                    // A property holding null still counts as present, and an empty name array
                    // matches any object.
                    foreach ( var v_nombrePropiedad in v_tipoPorValor.Key )
                    {
                        var v_propiedadDiscriminadora = v_objetoJson.EnumerateObject().FirstOrDefault( p => p.Name.Equals( v_nombrePropiedad, StringComparison.OrdinalIgnoreCase ) ).Value;
                        if ( v_propiedadDiscriminadora.ValueKind == JsonValueKind.Undefined )
                        {
                            v_continuar = false;
                            break;
                        }
                    }

                    if ( v_continuar )
                    {
                        v_tipoTemporal = v_tipoPorValor.Value;
                        break;
                    }
                }

                if ( v_tipoTemporal == null )
                {
                    throw new JsonException( $"Algunas de las siguientes propiedades son obligatorias para determinar el tipo: {string.Join(", ", this.tiposPorValor.Keys.Select(s => $"[{string.Join(", ", s)}]"))}" );
                }

                // Reading through the original reader advances it past the whole value, as a
                // converter's Read must.
                return (T)JsonSerializer.Deserialize(ref reader, v_tipoTemporal, options);
            }
        }

        /// <inheritdoc />
        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}
