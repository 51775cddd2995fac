using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class MiscExtensions
{
    // A random element; default(T) for an empty collection.
    public static T Random<T>(this IEnumerable<T> source)
    {
        var list = source as IList<T> ?? source.ToList();
        return list.Count == 0 ? default(T) : list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static void Increment<K>(this Dictionary<K, int> dict, K key, int amount = 1)
    {
        int value;
        dict.TryGetValue(key, out value);
        dict[key] = value + amount;
    }

    // Maps value from [fromMin, fromMax] onto [toMin, toMax] (not clamped).
    public static float Map(this int value, float fromMin, float fromMax, float toMin, float toMax)
    {
        return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
    }

    // Rotated counterclockwise by degrees.
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        float rad = degrees * Mathf.Deg2Rad;
        float sin = Mathf.Sin(rad), cos = Mathf.Cos(rad);
        return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
    }

    // Seconds as "h:mm:ss", or "m:ss" under an hour.
    public static string GetPrettyTime(this int seconds)
    {
        seconds = Mathf.Max(seconds, 0);
        int h = seconds / 3600, m = seconds % 3600 / 60, s = seconds % 60;
        return h > 0 ? string.Format("{0}:{1:00}:{2:00}", h, m, s) : string.Format("{0}:{1:00}", m, s);
    }

    // Lowercase hex MD5 of the UTF-8 text.
    public static string ToHash(this string text)
    {
        using (var md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
            var sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
