using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Dalrazo.Jsons.Modelos
{
	/// <summary>
	/// Conjunto de operaciones JsonPatch
	/// </summary>
	/// <remarks>
	/// https://datatracker.ietf.org/doc/html/rfc6902
	/// The serialized names are the lowercase [EnumMember] values, which are the JSON Patch
	/// operation names, not the C# member names.
	/// </remarks>
	[JsonConverter(typeof(JsonStringEnumMemberConverter))]
	public enum TipoDeOperacion
	{
		/// <summary>
		/// Añade un miempro a la ruta indicada. También puede ser una posición en un array. En su último caso reeplaza el valor y mueve el resto de elementos una posición a la derecha.
		/// </summary>
		/// <seealso cref="Modelos.JsonPatchOperacion.Path"/>
		[EnumMember(Value = "add")]
		Add,
		/// <summary>
		/// Reemplaza el miembro indicado en la propiedad Path
		/// </summary>
		/// <seealso cref="Modelos.JsonPatchOperacion.Path"/>
		[EnumMember(Value = "replace")]
		Replace,
		/// <summary>
		/// Elimina el miembro indicado
		/// </summary>
		[EnumMember(Value = "remove")]
		Remove,
		/// <summary>
		/// Mueve un miembro indicado en From a Path
		/// </summary>
		[EnumMember(Value = "move")]
		Move,
		/// <summary>
		/// Copia un miembro indicado en From a Path
		/// </summary>
		[EnumMember(Value = "copy")]
		Copy,
		/// <summary>
		/// Comprueba que el miembro indicado en Path es igual que el indicado en Value
		/// </summary>
		[EnumMember(Value = "test")]
		Test
	}
}
