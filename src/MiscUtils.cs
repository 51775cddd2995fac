using System;
using System.Text;

public static class MiscUtils
{
    private const string Chars = "abcdefghijklmnopqrstuvwxyz0123456789";

    public static string RandomString(int length)
    {
        var sb = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            sb.Append(Chars[UnityEngine.Random.Range(0, Chars.Length)]);
        }
        return sb.ToString();
    }

    // Seconds since 1970-01-01 as a UTC date, so a count of seconds shows as hh:mm:ss.
    public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
    {
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimeStamp);
    }
}
