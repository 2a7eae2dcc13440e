// Stand-in for the Unity JSONObject helper, backed by System.Text.Json.Nodes.
using System.Collections.Generic;
using System.Text.Json.Nodes;

public class JSONObject
{
    JsonNode node;

    public JSONObject() { }
    public JSONObject(string json) : this(json, true) { }
    public JSONObject(string json, bool strict) { node = JsonNode.Parse(json); }
    JSONObject(JsonNode n) { node = n; }

    static JSONObject Wrap(JsonNode n) { return new JSONObject(n); }

    public JSONObject this[string key]
    {
        get { return node is JsonObject o && o.TryGetPropertyValue(key, out JsonNode v) ? Wrap(v) : null; }
    }

    public JSONObject this[int index] { get { return list[index]; } }

    /// <summary>
    /// Each read of list builds a new list of wrappers, so adding to or removing from it leaves the
    /// object unchanged, unlike the library's list field.
    /// </summary>
    public List<JSONObject> list
    {
        get
        {
            List<JSONObject> r = new List<JSONObject>();
            if (node is JsonArray a) foreach (JsonNode v in a) r.Add(Wrap(v));
            else if (node is JsonObject o) foreach (KeyValuePair<string, JsonNode> p in o) r.Add(Wrap(p.Value));
            return r;
        }
    }

    public string str
    {
        get { return node is JsonValue v && v.TryGetValue(out string s) ? s : null; }
    }

    JsonObject Obj() { if (node == null) node = new JsonObject(); return (JsonObject)node; }

    public void AddField(string name, int value) { Obj()[name] = value; }
    public void AddField(string name, string value) { Obj()[name] = value; }
    public void AddField(string name, bool value) { Obj()[name] = value; }
    public void AddField(string name, JSONObject value) { Obj()[name] = value?.node?.DeepClone(); }

    public void Add(JSONObject value)
    {
        if (node == null) node = new JsonArray();
        ((JsonArray)node).Add(value?.node?.DeepClone());
    }

    public override string ToString() { return node == null ? "null" : node.ToJsonString(); }
}
