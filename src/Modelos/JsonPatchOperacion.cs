using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Dalrazo.Jsons.Conversores;


namespace Dalrazo.Jsons.Modelos
{
	/// <summary>
	/// Describe una operación dentro de un documento JSON Patch
	/// </summary>
	public class JsonPatchOperacion : IEquatable<JsonPatchOperacion>
	{
		/// <summary>
		/// Tipo de operación
		/// </summary>
		[Required]
		public TipoDeOperacion Op { get; set; }

		/// <summary>
		/// Ruta a la que hace referencia la operación
		/// </summary>
		[Required]
		public string Path { get; set; } = "";

		/// <summary>
		/// Valor de origen
		/// </summary>
		[JsonConverter(typeof(ConversorDynamic))]
		public dynamic? Value { get; set; }

		/// <summary>
		/// Dirección de origen
		/// </summary>
		public string? From { get; set; }


		/// <summary>
		/// Parameterless constructor, so a serializer can build the object and fill its properties
		/// afterwards; Path starts as an empty string rather than null.
		/// </summary>
		public JsonPatchOperacion() {}

		/// <summary>
		/// Inicializa las propiedades de un objeto JsonPatchOperacion
		/// </summary>
		/// <param name="p_op">Tipo de operación</param>
		/// <param name="p_path">Ruta del objetivo</param>
		/// <param name="p_value">Valor de la operación</param>
		/// <param name="p_from">Ruta del origen</param>
		public JsonPatchOperacion(TipoDeOperacion p_op, string p_path, dynamic? p_value, string? p_from)
		{
			Op = p_op;
			Path = p_path;
			Value = p_value;
			From = p_from;
		}

		/// <summary>
		/// Crea una operación para añadir un miembro
		/// </summary>
		/// <param name="p_path">Ruta al miembro</param>
		/// <param name="p_value">Valor a añadir</param>
		/// <returns>Operación Add</returns>
		public static JsonPatchOperacion Add(string p_path, dynamic p_value)
		{
			// Add, Replace and Test carry Value and leave From null; Move and Copy do the reverse,
			// so Equals and GetHashCode see null in the unused member.
			return new JsonPatchOperacion(TipoDeOperacion.Add, p_path, p_value, null);
		}

		/// <summary>
		/// Crea una operación para eliminar un valor
		/// </summary>
		/// <param name="p_path">Ruta al miembro que se quiere eliminar</param>
		/// <returns>Operación Remove</returns>
		public static JsonPatchOperacion Remove(string p_path)
		{
			return new JsonPatchOperacion(TipoDeOperacion.Remove, p_path, null, null);
		}

		/// <summary>
		/// Reemplaza un valor
		/// </summary>
		/// <param name="p_path">Ruta al miembro a reemplazar</param>
		/// <param name="p_value">Nuevo valor</param>
		/// <returns>Operación Replace</returns>
		public static JsonPatchOperacion Replace(string p_path, dynamic p_value)
		{
			return new JsonPatchOperacion(TipoDeOperacion.Replace, p_path, p_value, null);
		}

		/// <summary>
		/// Mueve un valor
		/// </summary>
		/// <param name="p_from">Ruta del valor a mover</param>
		/// <param name="p_path">Ruta de destino</param>
		/// <returns>Operación Move</returns>
		public static JsonPatchOperacion Move(string p_from, string p_path)
		{
			return new JsonPatchOperacion(TipoDeOperacion.Move, p_path, null, p_from);
		}

		/// <summary>
		/// Copy takes the source first and the target second, the same order as Move, while the
		/// constructor takes Path before From.
		/// </summary>
		public static JsonPatchOperacion Copy(string p_from, string p_path)
		{
			return new JsonPatchOperacion(TipoDeOperacion.Copy, p_path, null, p_from);
		}

		/// <summary>
		/// Realiza un test de que un valor es igual a uno
		/// </summary>
		/// <param name="p_path">Ruta al valor</param>
		/// <param name="p_value">Valor</param>
		/// <returns>Operación Test</returns>
		public static JsonPatchOperacion Test(string p_path, dynamic p_value)
		{
			return new JsonPatchOperacion(TipoDeOperacion.Test, p_path, p_value, null);
		}

		/// <summary>
		/// Comprueba si un objeto es igual que otro
		/// </summary>
		/// <param name="p_otro">Otro objeto a comparar</param>
		/// <returns>
		/// true si son iguales; false si no</returns>
		public bool Equals(JsonPatchOperacion p_otro)
		{
			// Value is compared with Object.Equals, so two values built separately that do not
			// override Equals (deserialized objects, for example) compare unequal even when their
			// content matches.
			return p_otro != null
				&& Op == p_otro.Op
				&& Path == p_otro.Path
				&& Object.Equals(Value, p_otro.Value)
				&& From == p_otro.From;
		}

		/// <summary>
		/// Comprueba si un objeto es igual que otro
		/// </summary>
		/// <param name="p_otro">Otro objeto a comparar</param>
		/// <returns>
		/// true si son iguales; false si no</returns>
		public override bool Equals(object p_otro)
		{
			// Requires the exact same runtime type, so an instance of a derived class never equals
			// a base JsonPatchOperacion with the same fields.
			if (p_otro == null || GetType() != p_otro.GetType())
			{
				return false;
			}
			else
			{
				JsonPatchOperacion v_otro = (JsonPatchOperacion)p_otro;
				return Equals(v_otro);
			}
		}

		/// <summary>
		/// Devuelve un código hash para la operación
		/// </summary>
		/// <returns>Código hash de la operación</returns>
		public override int GetHashCode()
		{
			// XOR of the four hashes; equal objects still give equal hashes because Equals
			// compares the same four members, with null counting as 0.
			return Op.GetHashCode()
				^ Path.GetHashCode()
				^ (Value == null ? 0 : Value.GetHashCode())
				^ (From == null ? 0 : From.GetHashCode());
		}
	}
}
