// Stand-in for the JSONObject library (global namespace), plain: parses a JSON text with System.Text.Json into a
// tree of JSONObject nodes (objects keep their keys and values in order, arrays their items).
using System.Collections.Generic;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type;
    /// <summary>Values of an object or items of an array, in order.</summary>
    public List<JSONObject> list = new List<JSONObject>();
    /// <summary>Keys of an object, matching list.</summary>
    public List<string> keys = new List<string>();
    public string str;
    public float n;
    public bool b;

    public float f => n;

    public JSONObject(string json)
    {
        using (JsonDocument doc = JsonDocument.Parse(json)) Read(doc.RootElement);
    }

    JSONObject(JsonElement e) { Read(e); }

    void Read(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                foreach (JsonProperty p in e.EnumerateObject()) { keys.Add(p.Name); list.Add(new JSONObject(p.Value)); }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                foreach (JsonElement item in e.EnumerateArray()) list.Add(new JSONObject(item));
                break;
            case JsonValueKind.String: type = Type.STRING; str = e.GetString(); break;
            case JsonValueKind.Number: type = Type.NUMBER; n = (float)e.GetDouble(); break;
            case JsonValueKind.True: case JsonValueKind.False: type = Type.BOOL; b = e.GetBoolean(); break;
            default: type = Type.NULL; break;
        }
    }

    public JSONObject this[int index] => list[index];

    /// <summary>The value under the key of an object; null when absent.</summary>
    public JSONObject GetField(string name)
    {
        int i = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        return i < 0 ? null : list[i];
    }

    public bool HasField(string name) { return type == Type.OBJECT && keys.Contains(name); }
}
