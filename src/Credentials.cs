using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Stores user credentials required to make tracked API calls.
/// </summary>
[Serializable]
public class Credentials
{
    /// <summary>
    /// The user id of the user associated
    /// with this device
    /// </summary>
    public string userid = string.Empty;

    /// <summary>
    /// The secret associated with this user.  This data
    /// should be stored securely and not viewable to
    /// the end user or easy to crack
    /// </summary>
    public string secret = string.Empty;

    /// <summary>
    /// Returns true if this credentials information contains
    /// user id information
    /// </summary>
    public bool HaveUserId()
    {
        // Empty means no user has been stored. Load sets an empty string when the key is absent.
        return (userid.Length > 0);
    }

    /// <summary>
    /// Stored in PlayerPrefs as plain strings.
    /// </summary>
    public void Save()
    {
        PlayerPrefs.SetString("userid", userid);
        PlayerPrefs.SetString("secret", secret);
        PlayerPrefs.Save();
    }

    public void Load()
    {
        userid = PlayerPrefs.GetString("userid", string.Empty);
        secret = PlayerPrefs.GetString("secret", string.Empty);
    }
}
