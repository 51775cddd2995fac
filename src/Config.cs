/*
 * Holds the parsed remote configuration JSON and answers lookups into it. Set must run first: it
 * stores the object, copies each entry of its "custom" section into a string dictionary, and only
 * then flags the config as initialized. The custom getters read that dictionary, while the section
 * getters return subtrees of the stored JSON or null.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;

public class Config
{
    public bool isInitialized { get; private set; }
    private JSONObject data;
    private Dictionary < string, string > customKeys = new Dictionary < string, string > ();

    public Config () {
        this.isInitialized = false;
    }

    /// <summary>
    /// Requires a "custom" field in which every entry has a "value" whose string is copied.
    /// isInitialized is set last, so a first call that throws while filling leaves it false.
    /// </summary>
    public void Set ( JSONObject data ) {
        this.data = data;
        this.FillCustomKeys ();

        this.isInitialized = true;
    }

    public bool ContainsCustomKey ( string key )
    {
        return this.customKeys.ContainsKey ( key );
    }

    public string GetCustom ( string key )
    {
        // Throws KeyNotFoundException for a missing key; check ContainsCustomKey first or use the
        // int overload with a default.
        return this.customKeys [ key ];
    }

    public int GetCustomInt ( string key )
    {
        return int.Parse ( this.customKeys [ key ] );
    }

    /// <summary>
    /// The default covers only a missing key; a present but non-numeric value still makes int.Parse
    /// throw.
    /// </summary>
    public int GetCustomInt ( string key, int defaultVal )
    {
        if ( this.ContainsCustomKey ( key ) )
            return int.Parse ( this.customKeys [ key ] );
        return defaultVal;
    }

    public float GetCustomFloat ( string key )
    {
        return float.Parse ( this.customKeys [ key ] );
    }

    /// <summary>
    /// Unlike the section getters below, this does not check isInitialized, so Set must have run
    /// before it is called.
    /// </summary>
    public JSONObject GetLocalization ( string language )
    {
        if ( this.data.HasField ( "localizations" ) && this.data [ "localizations" ].HasField ( language ) )
            return this.data [ "localizations" ] [ language ];
        return null;
    }

    public JSONObject GetInappConfig ()
    {
        // The platform section name comes from InappController.CONFIG_PLATFORM_NAME, keyed by the
        // running platform; null means there is no iap block or no block for this platform.
        if ( this.isInitialized && data.HasField ( "iap" ) )
        {
            string platformName = InappController.CONFIG_PLATFORM_NAME [ Application.platform ];
            if ( data [ "iap" ].HasField ( platformName ) )
                return data [ "iap" ] [ platformName ];
            return null;
        }

        return null;
    }

    /// <summary>
    /// Each section getter returns null before Set or when its key is absent, so callers must
    /// null-check the result.
    /// </summary>
    public JSONObject GetCardsConfig () {
        if ( this.isInitialized && data.HasField ( "cards" ) )
            return data [ "cards" ];

        return null;
    }

    public JSONObject GetSafePricesConfig () {
        if ( this.isInitialized && data.HasField ( "safes" ) )
            return data [ "safes" ];

        return null;
    }

    public JSONObject GetSafeContentConfig () {
        if ( this.isInitialized && data.HasField ( "contents_safes" ) )
            return data [ "contents_safes" ];

        return null;
    }

    public JSONObject GetCardUpgradeConfig () {
        if ( this.isInitialized && data.HasField ( "upgrades" ) )
            return data [ "upgrades" ];

        return null;
    }

    public JSONObject GetArenasConfig () {
        if ( this.isInitialized && data.HasField ( "arenas" ) )
            return data [ "arenas" ];

        return null;
    }

    private void FillCustomKeys()
    {
        // Cleared first because Set may run again with fresh data, and Dictionary.Add throws on a
        // key that is already present.
        this.customKeys.Clear();

        foreach (string key in this.data[ "custom" ].keys)
            this.customKeys.Add(key, this.data[ "custom" ] [ key ][ "value" ].str);
    }
}
