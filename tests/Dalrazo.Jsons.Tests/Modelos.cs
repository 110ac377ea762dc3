/*
 * Sample types shared by the tests: Cliente and Direccion are targets for patches and paths,
 * Animal, its subclasses and Especie drive the polymorphic converters, and Ficha, Banderas and
 * Permisos feed the schema and dynamic tests.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Dalrazo.Jsons.Tests
{
	public class Direccion
	{
		public string Calle { get; set; }
		public int Numero { get; set; }
		/// <summary>
		/// A static field and not a property, so it is not among the serialized members.
		/// </summary>
		public static readonly Direccion Ninguna = new();
	}

	public class Cliente
	{
		public string Nombre { get; set; }
		public string Alias { get; set; }
		public string Notas { get; set; }
		public string Comentario { get; set; }
		public string Telefono { get; set; }
		public string[] Etiquetas { get; set; }
		public Direccion Direccion { get; set; }
		public Direccion[] Direcciones { get; set; }
	}

	/// <summary>
	/// Makes Especie read and write as text, with "can" standing for Perro.
	/// </summary>
	[JsonConverter(typeof(JsonStringEnumMemberConverter))]
	public enum Especie
	{
		[EnumMember(Value = "can")] Perro,
		Gato,
		Pez
	}

	public enum Permisos
	{
		Leer = 1,
		Escribir = 2
	}

	/// <summary>
	/// The values are powers of two, so the schema range ends at 1+2+4 = 7.
	/// </summary>
	[Flags]
	public enum Banderas
	{
		Una = 1,
		Dos = 2,
		Cuatro = 4
	}

	public class Animal
	{
		public Especie Especie { get; set; }
		public string Nombre { get; set; }
	}

	public class Perro : Animal
	{
		public string Raza { get; set; }
	}

	public class Gato : Animal
	{
		public int Vidas { get; set; }
	}

	public class Ficha
	{
		/// <summary>
		/// The only required member, and the schema test expects it alone in "required".
		/// </summary>
		[Required]
		public string Nombre { get; set; }
		public int[] Numeros { get; set; }
		public int? Edad { get; set; }
		public Guid Codigo { get; set; }
		public IEnumerable<int> Pesos { get; set; }
		public Ficha[] Hijas { get; set; }
		public static readonly Ficha Vacia = new();
	}
}
