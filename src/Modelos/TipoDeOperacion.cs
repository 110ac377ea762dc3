namespace Dalrazo.Jsons.Modelos
{
	/// <summary>
	/// Conjunto de operaciones JsonPatch
	/// </summary>
	/// <remarks>
	/// https://datatracker.ietf.org/doc/html/rfc6902
	/// </remarks>
	public enum TipoDeOperacion
	{
		/// <summary>
		/// Añade un miempro a la ruta indicada. También puede ser una posición en un array. En su último caso reeplaza el valor y mueve el resto de elementos una posición a la derecha.
		/// </summary>
		/// <seealso cref="Modelos.JsonPatchOperacion.Path"/>
		Add,
		/// <summary>
		/// Reemplaza el miembro indicado en la propiedad Path
		/// </summary>
		/// <seealso cref="Modelos.JsonPatchOperacion.Path"/>
		Replace,
		/// <summary>
		/// Elimina el miembro indicado
		/// </summary>
		Remove,
		/// <summary>
		/// Mueve un miembro indicado en From a Path
		/// </summary>
		Move,
		/// <summary>
		/// Copia un miembro indicado en From a Path
		/// </summary>
		Copy,
		/// <summary>
		/// Comprueba que el miembro indicado en Path es igual que el indicado en Value
		/// </summary>
		Test
	}
}
