using System;
using System.Collections.Generic;

/// <summary>
/// A local data structure holding current session values.
/// </summary>
[Serializable]
public class LocalData
{
    /// <summary>
    /// The amount of free coins
    /// </summary>
    public int FreeCoins { get; set; }

    /// <summary>
    /// The time of the last coins update
    /// </summary>
    public DateTime LastCoins { get; set; }

    /// <summary>
    /// The secret key of the session
    /// </summary>
    public string SecretKey { get; set; }


    #region Serialize
    /// <summary>
    /// Serialize for saving in the local data cache.
    /// </summary>    
    public Dictionary<string, object> Serialize()
    {
        var data = new Dictionary<string, object>();
        data["freeCoins"] = FreeCoins;
        data["lastCoins"] = LastCoins.Ticks;
        data["secretKey"] = SecretKey;

        return data;
    }


    /// <summary>
    /// Deserializes the values from the local cache.
    /// </summary>   
    public void Deserialize(Dictionary<string, object> data)
    {
        // JSON numbers arrive as long, so they are unboxed as long before narrowing. A missing key
        // throws.
        FreeCoins = (int)(long)data["freeCoins"];
        // Older data without this key is treated as updated now.
        if(data.ContainsKey("lastCoins"))
            LastCoins = new DateTime((long)data["lastCoins"]);
        else
            LastCoins = DateTime.UtcNow;
        SecretKey = data["secretKey"] as string;
    }
    #endregion
}
