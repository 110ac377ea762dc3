/*
 * Chooses the concrete type for a JSON object from the value of one discriminator property, looked
 * up in a table that maps values to types. Values missing from the table go to an optional default
 * type. The function that reads the discriminator's value is built once in the constructor through
 * ConversorPorDiscriminador. Read parses a copy of the reader to inspect the object, then
 * deserializes from the original.
 */
using Macross.Json.Extensions;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Dalrazo.Jsons.Conversores
{
    /// <summary>
    ///     Implementación de un convertidor <see cref="JsonConverter" /> que usa un discriminador para clasificar el tipo
    ///     existente.
    /// </summary>
    /// <typeparam name="T">El tipo o clase base del modelo de datos a tratar.</typeparam>
    /// <typeparam name="TDiscriminador">El tipo del valor del discriminador utilizado.</typeparam>
    public class ConversorUnDiscriminador<T, TDiscriminador> : JsonConverter<T> where T : class
    {
        private readonly string discriminador;

        private readonly IDictionary<TDiscriminador, Type> tiposPorValor;

        private readonly Type tipoPredeterminado;

        private readonly Func<JsonElement, object> dameValorDiscriminador;

        public ConversorUnDiscriminador(string p_discriminador, IDictionary<TDiscriminador, Type> p_tiposPorValor, Type p_tipoPredeterminado)
        {
            this.discriminador = p_discriminador;
            this.tiposPorValor = p_tiposPorValor;
            this.tipoPredeterminado = p_tipoPredeterminado;
            // ObtenerDeValor only supports enums, numeric primitives, bool and string. Any other
            // TDiscriminador throws NotImplementedException here, at construction.
            this.dameValorDiscriminador = ConversorPorDiscriminador<T>.ObtenerDeValor<TDiscriminador>();
        }

        /// <inheritdoc />
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if ( reader.TokenType == JsonTokenType.Null )
            {
                return null;
            }

            Utf8JsonReader v_lectorCopiaAlDocumento = reader;
            using ( var v_documento = JsonDocument.ParseValue( ref v_lectorCopiaAlDocumento ) )
            {
                JsonElement v_objetoJson = v_documento.RootElement;
                // Matching ignores case. If two properties match, such as tipo and Tipo,
                // SingleOrDefault throws InvalidOperationException.
                JsonElement v_discriminador = v_objetoJson.EnumerateObject().SingleOrDefault( p => p.Name.Equals( this.discriminador, StringComparison.OrdinalIgnoreCase ) ).Value;
                if ( v_discriminador.ValueKind == JsonValueKind.Undefined )
                {
                    throw new JsonException( $"El parámetro discriminador '{this.discriminador}' es obligatorio para determinar el modelo" );
                }

                // For an enum, a JSON string is mapped by name through Enumeradores.MapeaEnum and
                // a number through the enum's underlying integer type. Any other JSON kind throws
                // NotImplementedException.
                var v_valorDiscriminador = (TDiscriminador)this.dameValorDiscriminador( v_discriminador );
                // Only a string discriminator can be null here, when its JSON value is null, and
                // that case falls through to the invalid-value exception.
                if ( v_valorDiscriminador != null )
                {
                    if ( this.tiposPorValor.TryGetValue( v_valorDiscriminador, out var v_tipoEspecifico ) )
                    {
                        return (T)JsonSerializer.Deserialize(ref reader, v_tipoEspecifico, options);
                    }

                    // A value absent from the table uses the default type. Without a default it is
                    // rejected below.
                    if ( this.tipoPredeterminado != null )
                    {
                        return (T)JsonSerializer.Deserialize(ref reader, this.tipoPredeterminado, options);
                    }
                }

                throw new JsonException( $"El parámetro discriminador '{this.discriminador}' tiene un valor no válido" );
            }
        }

        /// <inheritdoc />
        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}
