// Stand-in for the JsonOrg library (an org.json-style port): a parsed JSON object read by key.
using System;
using SimpleJSON;

namespace JsonOrg
{
    public class JsonObject
    {
        readonly JSONObject node;

        public JsonObject(string json)
        {
            node = JSONNode.Parse(json) as JSONObject;
            if (node == null) throw new FormatException("A JSON object text must begin with '{'");
        }

        public string GetString(string key)
        {
            var value = node[key];
            if (value == null) throw new FormatException("JSONObject[\"" + key + "\"] not found.");
            return value.Value;
        }
    }
}
