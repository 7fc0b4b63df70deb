// Stand-in of the SimpleJSON plug-in: the members the scripts call, on System.Text.Json.
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly JsonElement? element;

        private JSONNode(JsonElement? element)
        {
            this.element = element;
        }

        // Empty, missing or invalid text gives null.
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
                return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(aJSON))
                    return new JSONNode(doc.RootElement.Clone());
            }
            catch (JsonException)
            {
                return null;
            }
        }

        // A missing key gives an empty node, so chains like node["a"][0]["b"].Value don't throw.
        public JSONNode this[string aKey]
        {
            get
            {
                if (element.HasValue && element.Value.ValueKind == JsonValueKind.Object
                    && element.Value.TryGetProperty(aKey, out JsonElement child))
                    return new JSONNode(child);
                return new JSONNode(null);
            }
        }

        public JSONNode this[int aIndex]
        {
            get
            {
                if (element.HasValue && element.Value.ValueKind == JsonValueKind.Array
                    && aIndex >= 0 && aIndex < element.Value.GetArrayLength())
                    return new JSONNode(element.Value[aIndex]);
                return new JSONNode(null);
            }
        }

        // A string's text, a number's or bool's JSON text, "" for anything else.
        public string Value
        {
            get
            {
                if (!element.HasValue)
                    return "";
                switch (element.Value.ValueKind)
                {
                    case JsonValueKind.String: return element.Value.GetString();
                    case JsonValueKind.Number:
                    case JsonValueKind.True:
                    case JsonValueKind.False: return element.Value.GetRawText();
                    default: return "";
                }
            }
        }

        public int Count
        {
            get
            {
                if (!element.HasValue)
                    return 0;
                if (element.Value.ValueKind == JsonValueKind.Array)
                    return element.Value.GetArrayLength();
                if (element.Value.ValueKind == JsonValueKind.Object)
                    return element.Value.EnumerateObject().Count();
                return 0;
            }
        }

        /// <summary>
        /// A missing key gives an empty node here, not null, so converting it gives "". In
        /// SimpleJSON the node for a missing key compares equal to null, so the same conversion
        /// gives null.
        /// </summary>
        public static implicit operator string(JSONNode d)
        {
            return d is null ? null : d.Value;
        }

        /// <summary>
        /// ToString gives the bare Value here, so a string comes out unquoted and an object or
        /// array as "", where SimpleJSON gives the node's JSON text.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
