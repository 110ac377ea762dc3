using Macross.Json.Extensions;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Dalrazo.Jsons.Conversores
{
    /// <summary>
    ///     Implementación de un convertidor <see cref="JsonConverter" /> que usa el nombre de la propiedad existente para
    ///     clasificar el tipo existente.
    /// </summary>
    /// <typeparam name="T">El tipo o clase base del modelo de datos a tratar.</typeparam>
    public class ConversorPorUnaPropiedadExistente<T> : JsonConverter<T> where T : class
    {
        private readonly IDictionary<string, Type> tiposPorValor;

        private readonly Type tipoPredeterminado;

        public ConversorPorUnaPropiedadExistente(IDictionary<string, Type> p_tiposPorValor, Type p_tipoPredeterminado)
        {
            this.tiposPorValor = p_tiposPorValor;
            this.tipoPredeterminado = p_tipoPredeterminado;
        }

        /// <inheritdoc />
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A JSON null becomes a null result and neither the table nor the default type is
            // consulted.
            if ( reader.TokenType == JsonTokenType.Null )
            {
                return null;
            }

            Utf8JsonReader v_lectorCopiaAlDocumento = reader;
            using ( var v_documento = JsonDocument.ParseValue( ref v_lectorCopiaAlDocumento ) )
            {
                JsonElement v_objetoJson = v_documento.RootElement;
                // Starts from the default type, which may be null. That case is rejected after the
                // loop when no property matches.
                Type v_tipoTemporal = this.tipoPredeterminado;
                foreach ( var v_tipoPorValor in this.tiposPorValor )
                {
                    // Presence alone decides the match. A property holding null or a default value
                    // still counts, even though the summary asks for a value different from the
                    // default. Names are compared ignoring case, and the first one found counts.
                    JsonElement v_propiedadDiscriminadora = v_objetoJson.EnumerateObject().FirstOrDefault( p => p.Name.Equals( v_tipoPorValor.Key, StringComparison.OrdinalIgnoreCase ) ).Value;
                    if ( v_propiedadDiscriminadora.ValueKind != JsonValueKind.Undefined )
                    {
                        v_tipoTemporal = v_tipoPorValor.Value;
                        break;
                    }
                }

                if ( v_tipoTemporal == null )
                {
                    throw new JsonException( $"Algunas de las siguientes propiedades son obligatorias para determinar el tipo: {string.Join(", ", this.tiposPorValor.Keys)}" );
                }

                // Deserialize reads from the original reader, which is still at the start of the
                // object, and moves it past the whole value as the converter contract expects.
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
