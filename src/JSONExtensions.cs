using System;
using System.Collections.Generic;

public static class JSONExtensions
{
    // A JSON array of the items: each turned by toJson, or a string of the item when toJson is null.
    public static JSONObject FromEnumerable<T>(IEnumerable<T> items, Func<T, JSONObject> toJson = null)
    {
        var array = new JSONObject(JSONObject.Type.ARRAY);
        if (items != null)
        {
            foreach (T item in items)
            {
                array.Add(toJson != null ? toJson(item) : JSONObject.CreateStringObject(item == null ? string.Empty : item.ToString()));
            }
        }
        return array;
    }

    // Ints kept as strings, so large values survive the float of JSON numbers.
    public static void AddIntAsString(this JSONObject json, string name, int value)
    {
        json.AddField(name, value.ToString());
    }

    // Keeps field when name is absent or not an int.
    public static bool GetIntAsString(this JSONObject json, ref int field, string name)
    {
        JSONObject value = json[name];
        int parsed;
        if (value == null || value.str == null || !int.TryParse(value.str, out parsed))
        {
            return false;
        }
        field = parsed;
        return true;
    }
}
