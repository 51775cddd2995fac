// Stand-in for Facebook.MiniJSON: JSON to and from Dictionary<string, object> / List<object> / string / long / double / bool.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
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

        public static string Serialize(object obj)
        {
            return ToJson(obj).ToString();
        }

        static JSONObject ToJson(object v)
        {
            if (v == null) return new JSONObject();
            if (v is string || v is char || v is Enum) return JSONObject.CreateStringObject(v.ToString());
            if (v is bool) return new JSONObject((bool)v);
            if (v is int || v is long || v is short || v is byte || v is sbyte || v is uint || v is ushort) return new JSONObject(Convert.ToInt64(v));
            if (v is float || v is double || v is decimal || v is ulong)
            {
                double d = Convert.ToDouble(v);
                JSONObject n = new JSONObject(d);
                if (!double.IsNaN(d) && !double.IsInfinity(d)) { n.type = JSONObject.Type.BAKED; n.str = d.ToString("R", CultureInfo.InvariantCulture); }
                return n;
            }
            JSONObject o;
            if (v is IDictionary)
            {
                o = new JSONObject(JSONObject.Type.OBJECT);
                foreach (DictionaryEntry e in (IDictionary)v) o.AddField(e.Key.ToString(), ToJson(e.Value));
                return o;
            }
            if (v is IEnumerable)
            {
                o = new JSONObject(JSONObject.Type.ARRAY);
                foreach (object e in (IEnumerable)v) o.Add(ToJson(e));
                return o;
            }
            return JSONObject.CreateStringObject(v.ToString());
        }
    }
}
