// Stand-in for the SimpleJSON library: a JSON node over System.Text.Json.Nodes with indexers,
// Count, Value, AsInt, IsNull and string conversion. A missing key or index gives a null node.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => new(JsonNode.Parse(aJSON));
    }

    public class JSONNode
    {
        private readonly JsonNode _node;
        internal JSONNode(JsonNode node) { _node = node; }

        public JSONNode this[string key] => new(_node is JsonObject o && o.TryGetPropertyValue(key, out var v) ? v : null);
        public JSONNode this[int index] => new(_node is JsonArray a && index >= 0 && index < a.Count ? a[index] : null);

        public int Count => _node switch { JsonArray a => a.Count, JsonObject o => o.Count, _ => 0 };
        public bool IsNull => _node == null;

        public string Value => _node switch
        {
            null => "",
            JsonValue v when v.GetValueKind() == JsonValueKind.String => v.GetValue<string>(),
            _ => _node.ToJsonString()
        };

        public int AsInt => int.TryParse(Value, out var i) ? i : (double.TryParse(Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? (int)d : 0);

        public static implicit operator string(JSONNode node) => node?.Value;
        public override string ToString() => _node?.ToJsonString() ?? "null";
    }
}
