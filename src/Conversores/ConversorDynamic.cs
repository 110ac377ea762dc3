#region Componentes Usados
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dalrazo.Modelos;
#endregion

namespace Dalrazo.Jsons.Conversores;

public class ConversorDynamic:JsonConverter<dynamic>{
    public override dynamic Read(ref Utf8JsonReader p_lector,Type p_tipoDestino,JsonSerializerOptions p_opciones){
        // Read starts on the value's first token, so leading comments are skipped before deciding
        // what to build.
        SaltaComentarios(ref p_lector);
        return LeeValor(ref p_lector,"");
    }
    private bool SiguienteToken(ref Utf8JsonReader p_lector){
        if(!p_lector.Read()){
            return false;
        };
        return SaltaComentarios(ref p_lector);
    }
    /// <summary>
    /// Returns false if the data ends while skipping. The reader stays on the first token that is
    /// not a comment.
    /// </summary>
    private bool SaltaComentarios(ref Utf8JsonReader p_lector){
        while(p_lector.TokenType == JsonTokenType.Comment){
            if(!p_lector.Read()){
                return false;
            };
        }
        return true;
    }
    private dynamic LeeValor(ref Utf8JsonReader p_lector,string p_ruta){
        switch(p_lector.TokenType){
            case JsonTokenType.Null:
                return null;
            case JsonTokenType.True:
                return true;
            case JsonTokenType.False:
                return false;
            case JsonTokenType.Number:
                // Picks the narrowest type that fits. For example, 42 becomes int, 3000000000
                // overflows int and becomes long, and 1.5 becomes double.
                if(p_lector.TryGetInt32(out int entero)) return entero;
                if(p_lector.TryGetInt64(out long largo)) return largo;
                return p_lector.GetDouble();
            case JsonTokenType.String:
                //primero que todo tratamos de evaluar algunos de los posibles formatos de fechas
                if(DateTime.TryParse(p_lector.GetString(),out DateTime fechaHora)){
                    //en caso de que logremos convertirlo, esto no es suficiente, porque si la fecha/hora era solo una fecha o una hora
                    //el parser retornará la fecha/hora con información para completar, por eso, revisamos si estos tienen alguna diferencia
                    bool eraSoloFecha=DateOnly.TryParse(p_lector.GetString(),out DateOnly fecha);
                    // DateTime.TryParse also accepts text holding only a date or only a time and
                    // fills in the missing part. Checking DateOnly and TimeOnly separately keeps
                    // the original shape. Parsing follows the current culture, so the same text
                    // can give different results on another machine.
                    bool eraSoloHora=TimeOnly.TryParse(p_lector.GetString(),out TimeOnly hora);
                    //dependiendo de eso, solo retornaremos la fecha u hora
                    if(!eraSoloFecha && eraSoloHora) return hora;
                    if(eraSoloFecha && !eraSoloHora) return fecha;
                    return fechaHora;
                };
                //en caso de no ser una fecha, simplemente retornamos el texto
                return p_lector.GetString();
            case JsonTokenType.StartObject:
                return LeeObjeto(ref p_lector,p_ruta);
            case JsonTokenType.StartArray:
                return LeeArray(ref p_lector,p_ruta);
        };
        // Any token that cannot start a value, such as EndObject or PropertyName, ends the read
        // here.
        throw new NotSupportedException();
    }
    private object LeeObjeto(ref Utf8JsonReader p_lector,string p_ruta){
        //instanciamos el objeto simple que tendrá todas las propiedades que vamos a poblar
        var objeto=new ExpandoObject();
        //llamamos a repetir para recorrer los token para poblar el objeto
        SiguienteToken(ref p_lector);
        // Each value read leaves the reader on its last token, which is the closing token for
        // nested values. The SiguienteToken at the end of the loop therefore lands on the next
        // property name or on EndObject.
        while(p_lector.TokenType != JsonTokenType.EndObject){
            //aseguramos que el token esté en el nombre de la propiedad
            if(p_lector.TokenType != JsonTokenType.PropertyName){
                throw new JsonException();
            };
            //guardamos el nombre de la propiedad
            string propiedad=p_lector.GetString();
            //obtenemos el token de la propiedad
            SiguienteToken(ref p_lector);
            //obtenemos el valor actual, y el método se encargará de mover el cursor a continuar acorde
            object valor=LeeValor(ref p_lector,p_ruta+"/"+propiedad);
            //lo agregamos dentro del objeto
            if(!objeto.TryAdd(propiedad,valor)){
                // A repeated property name in the same object fails here instead of overwriting
                // the earlier value.
                throw new JsonException();
            };
            //movemos el cursor una vez más para evaluar el token actual
            SiguienteToken(ref p_lector);
        };
        return objeto;
    }
    private object LeeArray(ref Utf8JsonReader p_lector,string p_ruta){
        //creamos la lista que almacenará los elementos del array
        List<dynamic> elementos=new List<dynamic>();
        int indice=0;
        //llamamos a repetir para recorrer los token para poblar el objeto
        SiguienteToken(ref p_lector);
        while(p_lector.TokenType != JsonTokenType.EndArray){
            //obtenemos el valor actual, y el método se encargará de mover el cursor a continuar acorde
            dynamic valor=LeeValor(ref p_lector,$"{p_ruta}[{indice}]");
            //lo agregamos dentro de la lista
            elementos.Add(valor);
            indice++;
            //movemos el cursor una vez más para evaluar el token actual
            SiguienteToken(ref p_lector);
        };
        // Arrays come back as object arrays, not lists, and an empty JSON array gives an empty
        // array.
        return elementos.ToArray();
    }
    public override void Write(Utf8JsonWriter p_escritor,dynamic p_valor,JsonSerializerOptions p_opciones){
        // A null value is written as JSON null before GetType is called on it.
        if(p_valor == null){
            p_escritor.WriteNullValue();
            return;
        };
        Type tipoValor=p_valor.GetType();
        JsonConverter conversor=p_opciones.GetConverter(tipoValor);
        // A converter registered in the options for the value's type writes it. Excluding this
        // converter keeps a value that resolves back to it from re-entering Write endlessly.
        if(conversor != this && p_opciones.Converters.Any(p_conversor => p_conversor.CanConvert(tipoValor))){
            ((dynamic)conversor).Write(p_escritor,p_valor,p_opciones);
            return;
        };
        switch(p_valor){
            case Enum enumerado:
                ((dynamic)p_opciones.GetConverter(enumerado.GetType())).Write(p_escritor,(dynamic)enumerado,p_opciones);
                break;
            case bool booleano:
                ((dynamic)p_opciones.GetConverter(typeof(bool))).Write(p_escritor,booleano,p_opciones);
                break;
            case Secreto secreto:
                ((dynamic)p_opciones.GetConverter(typeof(Secreto))).Write(p_escritor,secreto,p_opciones);
                break;
            case string texto:
                ((dynamic)p_opciones.GetConverter(typeof(string))).Write(p_escritor,texto,p_opciones);
                break;
            case byte entero:
                ((dynamic)p_opciones.GetConverter(typeof(byte))).Write(p_escritor,entero,p_opciones);
                break;
            case sbyte entero:
                ((dynamic)p_opciones.GetConverter(typeof(sbyte))).Write(p_escritor,entero,p_opciones);
                break;
            case short entero:
                ((dynamic)p_opciones.GetConverter(typeof(short))).Write(p_escritor,entero,p_opciones);
                break;
            case ushort entero:
                ((dynamic)p_opciones.GetConverter(typeof(ushort))).Write(p_escritor,entero,p_opciones);
                break;
            case int entero:
                ((dynamic)p_opciones.GetConverter(typeof(int))).Write(p_escritor,entero,p_opciones);
                break;
            case uint entero:
                ((dynamic)p_opciones.GetConverter(typeof(uint))).Write(p_escritor,entero,p_opciones);
                break;
            case long entero:
                ((dynamic)p_opciones.GetConverter(typeof(long))).Write(p_escritor,entero,p_opciones);
                break;
            case ulong entero:
                ((dynamic)p_opciones.GetConverter(typeof(ulong))).Write(p_escritor,entero,p_opciones);
                break;
            case float decimales:
                ((dynamic)p_opciones.GetConverter(typeof(float))).Write(p_escritor,decimales,p_opciones);
                break;
            case double decimales:
                ((dynamic)p_opciones.GetConverter(typeof(double))).Write(p_escritor,decimales,p_opciones);
                break;
            case decimal decimales:
                ((dynamic)p_opciones.GetConverter(typeof(decimal))).Write(p_escritor,decimales,p_opciones);
                break;
            case TimeOnly hora:
                ((dynamic)p_opciones.GetConverter(typeof(TimeOnly))).Write(p_escritor,hora,p_opciones);
                break;
            case DateOnly fecha:
                ((dynamic)p_opciones.GetConverter(typeof(DateOnly))).Write(p_escritor,fecha,p_opciones);
                break;
            case DateTime fechaHora:
                ((dynamic)p_opciones.GetConverter(typeof(DateTime))).Write(p_escritor,fechaHora,p_opciones);
                break;
            case ExpandoObject dinamico:
                p_escritor.WriteStartObject();
                foreach(var par in dinamico){
                    p_escritor.WritePropertyName(par.Key);
                    Write(p_escritor,par.Value,p_opciones);
                };
                p_escritor.WriteEndObject();
                break;
            // ExpandoObject and string both implement IEnumerable, so their cases must stay above
            // this one. Otherwise they would be written as arrays of pairs or characters.
            case System.Collections.IEnumerable lista:
                Type tipo=lista.GetType();
                // Only an exact Dictionary<,> is written as an object. Other dictionary types fall
                // through and are written as arrays of their entries.
                if(tipo.IsGenericType && tipo.GetGenericTypeDefinition() == typeof(Dictionary<,>)){
                    p_escritor.WriteStartObject();
                    foreach(dynamic item in lista){
                        // JSON property names must be text, so a non-string key stops the write
                        // with JsonException.
                        if(item.Key.GetType()!=typeof(string)){
                            throw new JsonException();
                        };
                        p_escritor.WritePropertyName(item.Key);
                        Write(p_escritor,item.Value,p_opciones);
                    };
                    p_escritor.WriteEndObject();
                    break;
                };
                p_escritor.WriteStartArray();
                foreach (object item in lista){
                    Write(p_escritor,item,p_opciones);
                };
                p_escritor.WriteEndArray();
                break;
            default:
                p_escritor.WriteStartObject();
                // Writes every public instance property and then every public instance field, each
                // passed back through Write.
                foreach (var miembro in tipoValor.GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(p => new {Nombre=p.Name,Valor=p.GetValue(p_valor)}).Concat(tipoValor.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(p => new {Nombre=p.Name,Valor=p.GetValue(p_valor)}))){
                    p_escritor.WritePropertyName(miembro.Nombre);
                    Write(p_escritor,miembro.Valor,p_opciones);
                };
                p_escritor.WriteEndObject();
                break;
        }
    }
}
