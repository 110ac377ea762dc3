/*
 * Serializes a Type as a JSON Schema that describes values of that type, and throws if asked to
 * deserialize. Write opens the root object, writes the draft marker and hands off to Escribe.
 * Escribe tests the type's kind in a fixed order (enum, DateTime, bool, numeric, Nullable,
 * optional reference, array, string, generic sequence, class) and recurses into element,
 * underlying and member types. One HashSet of classes whose members are being written travels down
 * that recursion: a class is added before its members and removed after them, which stops
 * self-referencing types from recursing forever. EscribeEnum lets an enum be given either as a
 * name string or as an integer.
 */
using Macross.Json.Extensions;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalrazo.Jsons.Conversores
{
    /// <summary>
    /// As a JsonConverter&lt;Type&gt;, it writes a schema object wherever a Type value is
    /// serialized through it; the read direction throws.
    /// </summary>
    public class ConversorType : JsonConverter<Type>
    {
        public override Type? Read(ref Utf8JsonReader p_lector, Type p_tipoDestino, JsonSerializerOptions p_opciones)
        {
            // Any attempt to turn JSON back into a Type ends here, so objects holding Type members
            // can be written with this converter but not read.
            throw new NotSupportedException();
        }

        /// <summary>
        /// p_requerido only affects reference types here: when false, the schema is wrapped in a
        /// oneOf with "null". Value types and Nullable&lt;T&gt; ignore it. p_tiposEnCurso holds the
        /// classes whose properties are being written.
        /// </summary>
        private void Escribe(Utf8JsonWriter p_escritor, Type p_tipo, JsonSerializerOptions p_opciones, bool p_requerido, HashSet<Type> p_tiposEnCurso)
        {
            // Enums are tested first because Type.GetTypeCode returns an enum's underlying integer
            // code, so the numeric branch below would otherwise catch them and lose the member
            // names.
            if(p_tipo.IsEnum)
            {
                EscribeEnum(p_escritor, p_tipo, p_opciones);
            }
            else if(p_tipo == typeof(DateTime))
            {
                // DateTime becomes a string whose pattern expects a four-digit year, two-digit
                // month, day, hour, minute and second, a literal T, and the seconds followed
                // directly by Z.
                p_escritor.WritePropertyName("type");
                p_escritor.WriteStringValue("string");
                p_escritor.WritePropertyName("pattern");
                p_escritor.WriteStringValue("(\\d{4})-(\\d{2})-(\\d{2})T(\\d{2}):(\\d{2}):(\\d{2})Z");
            }
            else if(p_tipo.IsAssignableTo(typeof(bool)))
            {
                // Only bool itself is assignable to bool, so this branch is taken for bool alone;
                // bool? goes to the Nullable branch, which then comes back here for its inner
                // schema.
                p_escritor.WritePropertyName("type");
                p_escritor.WriteStringValue("boolean");
            }
            // Only the numeric types from sbyte to decimal have a type and bounds here; other
            // structs, such as Guid or char, get an empty schema below.
            else if(Type.GetTypeCode(p_tipo) is >= TypeCode.SByte and <= TypeCode.Decimal)
            {
                p_escritor.WritePropertyName("type");
                // The eight integer types give integer; float, double and decimal, the remaining
                // codes in the range, give number.
                if(p_tipo.IsAssignableTo(typeof(byte))
                   || p_tipo.IsAssignableTo(typeof(sbyte))
                   || p_tipo.IsAssignableTo(typeof(short))
                   || p_tipo.IsAssignableTo(typeof(ushort))
                   || p_tipo.IsAssignableTo(typeof(int))
                   || p_tipo.IsAssignableTo(typeof(uint))
                   || p_tipo.IsAssignableTo(typeof(long))
                   || p_tipo.IsAssignableTo(typeof(ulong)))
                {
                    p_escritor.WriteStringValue("integer");
                }
                else
                {
                    p_escritor.WriteStringValue("number");
                }
                // Bounds come from the type's own MinValue and MaxValue; for int this yields
                // minimum -2147483648 and maximum 2147483647, for byte 0 and 255.
                p_escritor.WritePropertyName("minimum");
                if(p_tipo.IsAssignableTo(typeof(byte)))
                {
                    p_escritor.WriteNumberValue(byte.MinValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(sbyte)))
                {
                    p_escritor.WriteNumberValue(sbyte.MinValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(short)))
                {
                    p_escritor.WriteNumberValue(short.MinValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(ushort)))
                {
                    p_escritor.WriteNumberValue(ushort.MinValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(int)))
                {
                    p_escritor.WriteNumberValue(int.MinValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(uint)))
                {
                    p_escritor.WriteNumberValue(uint.MinValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(long)))
                {
                    p_escritor.WriteNumberValue(long.MinValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(ulong)))
                {
                    p_escritor.WriteNumberValue(ulong.MinValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(float)))
                {
                    // float.MinValue and double.MinValue are the most negative finite values, not
                    // the smallest positive ones, so these ranges are symmetric around zero.
                    p_escritor.WriteNumberValue(float.MinValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(double)))
                {
                    p_escritor.WriteNumberValue(double.MinValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(decimal)))
                {
                    p_escritor.WriteNumberValue(decimal.MinValue);
                }
                p_escritor.WritePropertyName("maximum");
                if(p_tipo.IsAssignableTo(typeof(byte)))
                {
                    p_escritor.WriteNumberValue(byte.MaxValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(sbyte)))
                {
                    p_escritor.WriteNumberValue(sbyte.MaxValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(short)))
                {
                    p_escritor.WriteNumberValue(short.MaxValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(ushort)))
                {
                    p_escritor.WriteNumberValue(ushort.MaxValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(int)))
                {
                    p_escritor.WriteNumberValue(int.MaxValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(uint)))
                {
                    p_escritor.WriteNumberValue(uint.MaxValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(long)))
                {
                    p_escritor.WriteNumberValue(long.MaxValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(ulong)))
                {
                    p_escritor.WriteNumberValue(ulong.MaxValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(float)))
                {
                    p_escritor.WriteNumberValue(float.MaxValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(double)))
                {
                    p_escritor.WriteNumberValue(double.MaxValue);
                }
                else if(p_tipo.IsAssignableTo(typeof(decimal)))
                {
                    p_escritor.WriteNumberValue(decimal.MaxValue);
                }
            }
            else
            {
                // Nullable<T> is a value type, so it never reaches the optional-reference branch;
                // it is written as oneOf the underlying schema and a null type, for example int?
                // gives the bounded integer schema plus null.
                if(p_tipo.IsGenericType
                   && p_tipo.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    p_escritor.WritePropertyName("oneOf");
                    p_escritor.WriteStartArray();
                    p_escritor.WriteStartObject();
                    Type? tipoInterno = Nullable.GetUnderlyingType(p_tipo);
                    // The inner call passes true because the null alternative is already written
                    // here.
                    Escribe(p_escritor, tipoInterno!, p_opciones, true, p_tiposEnCurso);
                    p_escritor.WriteEndObject();
                    p_escritor.WriteStartObject();
                    p_escritor.WritePropertyName("type");
                    p_escritor.WriteStringValue("null");
                    p_escritor.WriteEndObject();
                    p_escritor.WriteEndArray();
                    return;
                }
                // A reference type that is not required is written as oneOf its own schema and a
                // null type.
                if(!p_requerido && !p_tipo.IsValueType)
                {
                    p_escritor.WritePropertyName("oneOf");
                    p_escritor.WriteStartArray();
                    p_escritor.WriteStartObject();
                    // The recursive call passes true for p_requerido; passing false again would
                    // land back in this branch and recurse without end.
                    Escribe(p_escritor, p_tipo, p_opciones, true, p_tiposEnCurso);
                    p_escritor.WriteEndObject();
                    p_escritor.WriteStartObject();
                    p_escritor.WritePropertyName("type");
                    p_escritor.WriteStringValue("null");
                    p_escritor.WriteEndObject();
                    p_escritor.WriteEndArray();
                    return;
                }
                // Array elements are passed as not required, so string[] gives items of oneOf
                // string and null, while int[] gives plain integer items.
                if(p_tipo.IsArray)
                {
                    p_escritor.WritePropertyName("type");
                    p_escritor.WriteStringValue("array");
                    p_escritor.WritePropertyName("items");
                    p_escritor.WriteStartObject();
                    Type? tipoInterno = p_tipo.GetElementType();
                    Escribe(p_escritor, tipoInterno!, p_opciones, false, p_tiposEnCurso);
                    p_escritor.WriteEndObject();
                    return;
                }
                // string reaches here only after the optional wrapper has been handled; inside
                // that wrapper the call is required and ends here with a bare string type.
                if(p_tipo.IsAssignableTo(typeof(string)))
                {
                    p_escritor.WritePropertyName("type");
                    p_escritor.WriteStringValue("string");
                    return;
                }
                // Only generic types qualify, so List<int> or IEnumerable<string> is an array
                // here, while a non-generic type that implements IEnumerable<T> falls through to
                // the class branch and is described by its public members.
                if(p_tipo.IsGenericType
                   && p_tipo.GetInterfaces().Append(p_tipo).Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)))
                {
                    p_escritor.WritePropertyName("type");
                    p_escritor.WriteStringValue("array");
                    p_escritor.WritePropertyName("items");
                    p_escritor.WriteStartObject();
                    // The first IEnumerable<> interface, or the type itself when it is IEnumerable<>,
                    // decides the item type; for a dictionary this is KeyValuePair<K,V>.
                    Type? tipoInterno = p_tipo.GetInterfaces().Append(p_tipo).First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
                    Escribe(p_escritor, tipoInterno, p_opciones, false, p_tiposEnCurso);
                    p_escritor.WriteEndObject();
                    return;
                }
                // Classes become objects listing their public instance properties and fields;
                // interfaces that are not generic sequences match no branch and, like the structs
                // noted above, leave the schema empty.
                if(p_tipo.IsClass)
                {
                    // The object type is written before the cycle check so that a class met again
                    // still gets a valid, if shallow, schema.
                    p_escritor.WritePropertyName("type");
                    // A member counts as required when it carries RequiredAttribute; names are the
                    // CLR member names, since p_opciones is not consulted for naming. The query is
                    // lazy, so it runs once for the properties and again for the required list.
                    var propiedades = p_tipo.GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(p => new { Nombre = p.Name, Tipo = p.PropertyType, Requerido = p.GetCustomAttributes<RequiredAttribute>().Any() }).Concat(p_tipo.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(p => new { Nombre = p.Name, Tipo = p.FieldType, Requerido = p.GetCustomAttributes<RequiredAttribute>().Any() }));
                    p_escritor.WriteStringValue("object");
                    // A class met again inside its own properties, such as a tree node, is
                    // described only as an object, so the schema ends.
                    if(!p_tiposEnCurso.Add(p_tipo))
                    {
                        // Nothing is removed on this path because this call did not add the type.
                        return;
                    }
                    p_escritor.WritePropertyName("properties");
                    p_escritor.WriteStartObject();
                    // A member without RequiredAttribute is passed as not required, so a string
                    // property becomes oneOf string and null, while an int property stays a plain
                    // integer.
                    foreach(var propiedad in propiedades)
                    {
                        p_escritor.WritePropertyName(propiedad.Nombre);
                        p_escritor.WriteStartObject();
                        Escribe(p_escritor, propiedad.Tipo, p_opciones, propiedad.Requerido, p_tiposEnCurso);
                        p_escritor.WriteEndObject();
                    }
                    p_escritor.WriteEndObject();
                    // The required array is written even when empty; it lists the marked names in
                    // the order the query yields them.
                    p_escritor.WritePropertyName("required");
                    p_escritor.WriteStartArray();
                    var requeridos = propiedades.Where(p => p.Requerido);
                    foreach(var requerido in requeridos)
                    {
                        p_escritor.WriteStringValue(requerido.Nombre);
                    }
                    p_escritor.WriteEndArray();
                    // Removing the class after its members lets the same class be described in
                    // full again at a sibling position, such as two properties of the same type;
                    // only nesting inside itself is cut short.
                    p_tiposEnCurso.Remove(p_tipo);
                }
            }
        }

        /// <summary>
        /// Each enum gets a oneOf with two alternatives, a string limited to the member names and
        /// an integer limited to the member values, so both textual and numeric encodings validate.
        /// </summary>
        private void EscribeEnum(Utf8JsonWriter p_escritor, Type p_tipo, JsonSerializerOptions p_opciones)
        {
            IEnumerable<object> valoresEnum = Enum.GetValues(p_tipo).Cast<object>();
            p_escritor.WritePropertyName("oneOf");
            p_escritor.WriteStartArray();
            p_escritor.WriteStartObject();
            p_escritor.WritePropertyName("type");
            p_escritor.WriteStringValue("string");
            p_escritor.WritePropertyName("enum");
            p_escritor.WriteStartArray();
            foreach(object valor in valoresEnum)
            {
                string? nombre = Enum.GetName(p_tipo, valor);
                // The EnumMember Value, when present, replaces the member name, so a member tagged
                // with EnumMember Value "x" is listed as "x".
                string? nombreEnum = p_tipo.GetMember(nombre!)[0].GetCustomAttributes(typeof(EnumMemberAttribute), false)
                                                           .Cast<EnumMemberAttribute>().Select(p_enumMember => p_enumMember.Value).FirstOrDefault();
                p_escritor.WriteStringValue(nombreEnum ?? nombre);
            }
            p_escritor.WriteEndArray();
            p_escritor.WriteEndObject();
            p_escritor.WriteStartObject();
            p_escritor.WritePropertyName("type");
            p_escritor.WriteStringValue("integer");
            // Convert.ToDecimal converts each boxed value through its underlying integer type;
            // decimal holds every value of every integral type, including ulong.
            IEnumerable<decimal> valoresEnumDecimal = valoresEnum.Select(v => Convert.ToDecimal(v));
            if(p_tipo.GetCustomAttributes<FlagsAttribute>().Any())
            {
                // The maximum combines every positive value bit by bit: flags 1,2,4 give 7, and so
                // do 1,2,3,4.
                decimal valorMaximo = valoresEnumDecimal.Where(v => v > 0).Aggregate(0UL, (p_maximo, v) => p_maximo | (ulong)v);
                p_escritor.WritePropertyName("minimum");
                p_escritor.WriteNumberValue(0);
                p_escritor.WritePropertyName("maximum");
                p_escritor.WriteNumberValue(valorMaximo);
                p_escritor.WritePropertyName("description");
                // The description lists each member as value: name, using the EnumMember Value
                // when present, after a fixed lead sentence; for flags None=0, A=1, B=2 it lists
                // 0: None, then 1: A, then 2: B, separated by a comma and line break.
                string descripcion = string.Join(",\r\n ", valoresEnum.Select(v =>
                {
                    string? nombre = Enum.GetName(p_tipo, v);
                    string? nombreEnum = p_tipo.GetMember(nombre!)[0].GetCustomAttributes(typeof(EnumMemberAttribute), false)
                                                               .Cast<EnumMemberAttribute>().Select(p_enumMember => p_enumMember.Value).FirstOrDefault();
                    return $"{Convert.ToDecimal(v)}: {nombreEnum ?? nombre}";
                }));
                p_escritor.WriteStringValue("Sumatorio de uno o más valores preestablecidos.\r\n " + descripcion);
            }
            else
            {
                // Without Flags the integer must equal one of the declared values, for example an
                // enum with members 1 and 3 accepts 1 or 3 but not 2.
                p_escritor.WritePropertyName("enum");
                p_escritor.WriteStartArray();
                foreach(decimal valor in valoresEnumDecimal)
                {
                    p_escritor.WriteNumberValue(valor);
                }
                p_escritor.WriteEndArray();
            }
            p_escritor.WriteEndObject();
            p_escritor.WriteEndArray();
        }

        /// <summary>
        /// Write produces the whole schema document: for typeof(string) the output is the $schema
        /// member plus oneOf string and null, because the root is passed as not required.
        /// </summary>
        public override void Write(Utf8JsonWriter p_escritor, Type p_valor, JsonSerializerOptions p_opciones)
        {
            // A null Type is written as JSON null instead of a schema.
            if(p_valor is null)
            {
                p_escritor.WriteNullValue();
                return;
            }
            p_escritor.WriteStartObject();
            p_escritor.WritePropertyName("$schema");
            p_escritor.WriteStringValue("https://json-schema.org/draft/2020-12/schema");
            // A fresh HashSet per call keeps cycle tracking separate between serialized Type
            // values.
            Escribe(p_escritor, p_valor, p_opciones, false, new HashSet<Type>());
            p_escritor.WriteEndObject();
        }
    }
}
