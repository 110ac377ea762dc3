using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Dalrazo.Jsons.Modelos
{
    /// <summary>
    /// The serialized names are the lowercase [EnumMember] values, which are the JSON Patch
    /// operation names, not the C# member names.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumMemberConverter))]
    public enum TipoDeOperacion
    {
        [EnumMember(Value = "add")] Add,
        [EnumMember(Value = "remove")] Remove,
        [EnumMember(Value = "replace")] Replace,
        [EnumMember(Value = "move")] Move,
        [EnumMember(Value = "copy")] Copy,
        [EnumMember(Value = "test")] Test
    }
}
