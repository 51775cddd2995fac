/*
 * String helpers: Base64 encoding through NetworkUtils, and copying the strings of a JSON array
 * into a collection.
 */
using System.Collections.Generic;

namespace Common
{
    public static class CommonExtensions
    {
        public static string EncodeBase64(this string text)
        {
            return NetworkUtils.EncodeBase64(text);
        }

        // Adds the strings of a JSON array to the collection.
        public static void ToCollection(this ICollection<string> collection, JSONObject json)
        {
            // Null or non-array JSON adds nothing; otherwise each item's str is added in order.
            if (json == null || !json.IsArray)
            {
                return;
            }
            foreach (JSONObject item in json.list)
            {
                collection.Add(item.str);
            }
        }
    }
}
