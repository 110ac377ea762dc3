using System.Text.Json;
using Dalrazo.Jsons.Modelos;

// Aplica el documento JSON Patch del fichero indicado a un pedido de ejemplo
var v_opciones = new JsonSerializerOptions(JsonSerializerDefaults.Web) { WriteIndented = true };
var v_operaciones = JsonSerializer.Deserialize<JsonPatchOperacion[]>(File.ReadAllText(args[0]), v_opciones);

var v_pedido = new Pedido
{
	Cliente = "Ana",
	Notas = "Entregar por la tarde",
	Telefono = "600123123",
	Productos = new[] { "pan", "leche" },
	Direccion = new Direccion { Calle = "Mayor", Numero = 1 }
};

Console.WriteLine("Antes:");
Console.WriteLine(JsonSerializer.Serialize(v_pedido, v_opciones));
Console.WriteLine("Después:");
Console.WriteLine(JsonSerializer.Serialize(v_operaciones.Aplica(v_pedido, v_opciones), v_opciones));

/// <summary>
/// Pedido de ejemplo
/// </summary>
public class Pedido
{
	public string Cliente { get; set; }
	public string Notas { get; set; }
	public string Comentario { get; set; }
	public string Regalo { get; set; }
	public string Telefono { get; set; }
	public string[] Productos { get; set; }
	public Direccion Direccion { get; set; }
}

/// <summary>
/// Dirección de entrega
/// </summary>
public class Direccion
{
	public string Calle { get; set; }
	public int Numero { get; set; }
}
