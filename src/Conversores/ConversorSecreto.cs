/*
 * Reads a Secreto from a JSON string, skipping any comment tokens before it. On writing it always
 * emits a fixed row of asterisks, so the real value never reaches the output.
 */
using Dalrazo.Modelos;
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalrazo.Jsons.Conversores
{
    public class ConversorSecreto: JsonConverter<Secreto>
    {
        public override Secreto Read(ref Utf8JsonReader p_lector, Type p_tipoDestino, JsonSerializerOptions p_opciones)
        {
            SaltaComentarios(ref p_lector);
            // Converts through Secreto's explicit conversion from string. GetString throws if the
            // current token is neither a string nor null.
            return (Secreto)p_lector.GetString();
        }

        private bool SaltaComentarios(ref Utf8JsonReader p_lector)
        {
            while ( p_lector.TokenType == JsonTokenType.Comment )
            {
                if ( !p_lector.Read() )
                {
                    return false;
                }
            }

            return true;
        }

        public override void Write(Utf8JsonWriter p_escritor, Secreto p_valor, JsonSerializerOptions p_opciones)
        {
            p_escritor.WriteStringValue("**********");
        }
    }
}
