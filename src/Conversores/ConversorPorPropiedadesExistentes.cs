using Macross.Json.Extensions;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalrazo.Jsons.Conversores
{
    /// <summary>
    ///     Utilidad para la creación de convertidores JSON utilizando la presencia de propiedades.
    /// </summary>
    public static class ConversorPorPropiedadesExistentes<T> where T : class
    {
        /// <summary>
        ///     Obtiene un convertidor <see cref="JsonConverter{T}" /> JSON.
        /// </summary>
        /// <param name="p_tiposPorValor">
        ///     Tabla de tipos en función de la existencia de propiedades. La propiedad
        ///     deberán tener el valor distinto del predeterminado.
        /// </param>
        /// <param name="p_tipoPredeterminado">
        ///     Tipo que se apica por defecto, cuando la propiedad no corresponde o
        ///     no existe en la lista.
        /// </param>
        public static ConversorPorUnaPropiedadExistente<T> ParaUnaPropiedadeExistente(IDictionary<string, System.Type> p_tiposPorValor,
                                                                           System.Type p_tipoPredeterminado = null)
        {
            // Entries are checked in the dictionary's enumeration order, and the first property
            // found decides the type.
            return new ConversorPorUnaPropiedadExistente<T>( p_tiposPorValor, p_tipoPredeterminado );
        }

        /// <summary>
        ///     Obtiene un convertidor <see cref="JsonConverter{T}" /> JSON.
        /// </summary>
        /// <param name="p_tiposPorValor">
        ///     Tabla de tipos en función de la existencia de propiedades. La
        ///     propiedades deberán tener el valor distinto del predeterminado.
        /// </param>
        /// <param name="p_tipoPredeterminado">
        ///     Tipo que se apica por defecto, cuando no corresponde o no existe en
        ///     la lista.
        /// </param>
        public static ConversorPorVariasPropiedadesExistentes<T> ParaVariasPropiedadesExistentes(IDictionary<string[], System.Type> p_tiposPorValor,
                                                                                       System.Type p_tipoPredeterminado = null)
        {
            // Each key lists properties that must all be present. The first entry whose list is
            // fully present wins, so entries with more names should come first when their lists
            // overlap.
            return new ConversorPorVariasPropiedadesExistentes<T>( p_tiposPorValor, p_tipoPredeterminado );
        }
    }
}
