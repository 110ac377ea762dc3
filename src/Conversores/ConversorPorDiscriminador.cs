using Macross.Json.Extensions;
using Dalrazo.Utilidades;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Dalrazo.Jsons.Conversores
{
    /// <summary>
    /// Utilidad para la creación de convertidores JSON utilizando discriminadores en posiciones de varios veces 
    /// </summary>
    public static class ConversorPorDiscriminador<T> where T : class
    {
        /// <summary>
        ///     Obtiene un convertidor <see cref="JsonConverter{T}" /> JSON polimórfico a partir de un único discriminador.
        /// </summary>
        /// <param name="p_discriminador">
        ///     El nombre de la propiedad que representa el discriminador. Debería tener el mismo nombre
        ///     en todas las clases genéricas.
        /// </param>
        /// <param name="p_tiposPorValor">Tabla de tipos en función del valor del discriminador.</param>
        /// <param name="p_tipoPredeterminado">
        ///     Tipo que se apica por defecto, cuando el discriminador no corresponde o
        ///     no existe en la lista.
        /// </param>
        /// <typeparam name="TDiscriminador">
        ///     El tipo de dato de la propiedad discriminadora. Normalmente un enumerado con el
        ///     mismo nombre en todas las clases, asegurando que todos los posibles valores estén disponibles en el enumerado en
        ///     todos los modelos.
        /// </typeparam>
        public static ConversorUnDiscriminador<T, TDiscriminador> ParaDiscriminador<TDiscriminador>(string p_discriminador, IDictionary<TDiscriminador, System.Type> p_tiposPorValor, System.Type p_tipoPredeterminado = null)
        {
            // The factory only forwards its arguments; the discriminator reader is resolved in the
            // converter's constructor, so an unsupported TDiscriminador throws when this is
            // called, not on the first Read.
            return new ConversorUnDiscriminador<T, TDiscriminador>( p_discriminador, p_tiposPorValor, p_tipoPredeterminado );
        }

        /// <summary>
        ///     Obtiene un convertidor <see cref="JsonConverter{T}" /> JSON polimórfico a partir de dos discriminadores.
        /// </summary>
        /// <param name="p_discriminador1">
        ///     El nombre de la 1ª propiedad que representa el discriminador. Debería
        ///     tener el mismo nombre en todas las clases genéricas.
        /// </param>
        /// <param name="p_discriminador2">
        ///     El nombre de la 2ª propiedad que representa el discriminador. Debería
        ///     tener el mismo nombre en todas las clases genéricas.
        /// </param>
        /// <param name="p_tiposPorValor">Tabla de tipos en función del valor del discriminador.</param>
        /// <param name="p_tipoPredeterminado">
        ///     Tipo que se apica por defecto, cuando el discriminador no corresponde o
        ///     no existe en la lista.
        /// </param>
        /// <typeparam name="TDiscriminadores">
        ///     El tipo de dato de las propiedades discriminadoras. Normalmente un
        ///     enumerado con el mismo nombre en todas las clases, asegurando que todos los posibles valores estén
        ///     disponibles en el enumerado en todos los modelos.
        /// </typeparam>
        public static ConversorVariosDiscriminadores<T, TDiscriminadores> ParaDiscriminadores<TDiscriminadores>(string p_discriminador1,
                                                                                                                 string p_discriminador2,
                                                                                                                 IDictionary<(string, TDiscriminadores)[], System.Type> p_tiposPorValor,
                                                                                                                 System.Type p_tipoPredeterminado = null)
        {
            // Keys of p_tiposPorValor are compared by content: the (name, value) pairs found, in the
            // same order.
            return new ConversorVariosDiscriminadores<T, TDiscriminadores>( p_discriminador1, p_discriminador2, p_tiposPorValor, p_tipoPredeterminado );
        }

        /// <summary>
        /// Picks the numeric reader whose key type accepts the enum's underlying type, so an enum
        /// backed by byte uses GetByte. The enum may be read from a JSON string by name or from a
        /// JSON number.
        /// </summary>
        private static Func<JsonElement, object> ObtenerValorEnum<TEnum>(Dictionary<System.Type, Func<JsonElement, object>> p_obtenerValorNumerico)
        {
            System.Type v_tipoEnum = typeof(TEnum);
            System.Type v_tipoDatoEnum = Enum.GetUnderlyingType( v_tipoEnum );
            foreach ( var v_obtenerValorNumerico in p_obtenerValorNumerico )
            {
                // Dictionary enumeration order decides which entry wins; for primitive types only
                // the exact key matches, so the order does not change the result here.
                if ( v_tipoDatoEnum.IsAssignableTo( v_obtenerValorNumerico.Key ) )
                {
                    return ( e ) =>
                           {
                               if ( e.ValueKind == JsonValueKind.String )
                               {
                                   return (TEnum)Enumeradores.MapeaEnum( e.GetString(), v_tipoEnum );
                               }

                               if ( e.ValueKind == JsonValueKind.Number )
                               {
                                   // The unboxed value is the underlying integer type, and
                                   // unboxing it as TEnum is allowed because an enum and its
                                   // underlying type share a boxed layout.
                                   return (TEnum)v_obtenerValorNumerico.Value( e );
                               }

                               // Any other JSON kind, such as null or a boolean, has no enum
                               // reading and throws.
                               throw new NotImplementedException();
                           };
                }
            }

            // Reached only if the underlying type is not one of the eight integer types listed by
            // the caller.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the reader whose key type TValor can be assigned to. For a value type that is
        /// only its own type, so the cast in the lambda unboxes to the exact type it boxed.
        /// </summary>
        private static Func<JsonElement, object> ObtenerValorSimple<TValor>(Dictionary<System.Type, Func<JsonElement, object>> p_obtenerValor)
        {
            System.Type v_tipo = typeof(TValor);
            foreach ( var v_obtenerValor in p_obtenerValor )
            {
                if ( v_tipo.IsAssignableTo( v_obtenerValor.Key ) )
                {
                    return ( e ) => (TValor)v_obtenerValor.Value( e );
                }
            }

            // TValor is a value type with no reader in the table, for example DateTime or Guid.
            throw new NotImplementedException();
        }

        /// <summary>
        ///     Retorna una función que permite obtener el valor apropiado de un <see cref="JsonElement" />.
        /// </summary>
        /// <typeparam name="TValor">El tipo del valor a retornar.</typeparam>
        public static Func<JsonElement, object> ObtenerDeValor<TValor>()
        {
            // Builds the reader once per converter instance. The returned function boxes its
            // result, which callers cast back to the discriminator type.
            System.Type v_tipo = typeof(TValor);

            if ( v_tipo.IsValueType )
            {
                if ( v_tipo.IsEnum )
                {
                    // Enums are checked before the general table because an enum value type would
                    // not be assignable to any primitive key there.
                    return ObtenerValorEnum<TValor>( new Dictionary<System.Type, Func<JsonElement, object>>
                                                    {
                                                        {typeof(byte), e => e.GetByte()},
                                                        {typeof(sbyte), e => e.GetSByte()},
                                                        {typeof(short), e => e.GetInt16()},
                                                        {typeof(ushort), e => e.GetUInt16()},
                                                        {typeof(int), e => e.GetInt32()},
                                                        {typeof(uint), e => e.GetUInt32()},
                                                        {typeof(long), e => e.GetInt64()},
                                                        {typeof(ulong), e => e.GetUInt64()}
                                                    } );
                }

                return ObtenerValorSimple<TValor>( new Dictionary<System.Type, Func<JsonElement, object>>
                                                   {
                                                       {typeof(bool), e => e.GetBoolean()},
                                                       {typeof(byte), e => e.GetByte()},
                                                       {typeof(sbyte), e => e.GetSByte()},
                                                       {typeof(short), e => e.GetInt16()},
                                                       {typeof(ushort), e => e.GetUInt16()},
                                                       {typeof(int), e => e.GetInt32()},
                                                       {typeof(uint), e => e.GetUInt32()},
                                                       {typeof(long), e => e.GetInt64()},
                                                       {typeof(ulong), e => e.GetUInt64()},
                                                       {typeof(float), e => e.GetSingle()},
                                                       {typeof(double), e => e.GetDouble()},
                                                       {typeof(decimal), e => e.GetDecimal()}
                                                   } );
            }

            if ( v_tipo.IsClass )
            {
                if ( v_tipo == typeof(string) )
                {
                    return ( e ) => e.GetString();
                }

                // string is the only reference type supported as a discriminator.
                throw new NotImplementedException();
            }

            throw new NotImplementedException();
        }
    }
}
