// Stand-in for Facebook.MiniJSON: JSON to Dictionary<string, object> / List<object> / string / long / double / bool.
using System.Collections.Generic;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            // Trailing text after the value gives null here; MiniJSON itself returns the first
            // value and ignores the rest.
            return Plain(new JSONObject(json));
        }

        static object Plain(JSONObject o)
        {
            switch (o.type)
            {
                case JSONObject.Type.STRING: return o.str;
                case JSONObject.Type.NUMBER: return o.useInt ? (object)o.i : o.d;
                case JSONObject.Type.BOOL: return o.b;
                case JSONObject.Type.ARRAY:
                    List<object> l = new List<object>();
                    foreach (JSONObject v in o.list) l.Add(Plain(v));
                    return l;
                case JSONObject.Type.OBJECT:
                    Dictionary<string, object> d = new Dictionary<string, object>();
                    for (int k = 0; k < o.list.Count; k++) d[o.keys[k]] = Plain(o.list[k]);
                    return d;
                default: return null;
            }
        }
    }
}
