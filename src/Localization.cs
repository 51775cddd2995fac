using System.Collections.Generic;
using UnityEngine;

// The texts of one language from the config's "localizations" section: { "<lang>": { KEY: text } }.
public static class Localization
{
    public const string DefaultLanguage = "en";

    private static readonly Dictionary<string, string> texts = new Dictionary<string, string>();

    public static string Language { get; private set; }

    public static void LoadLanguage(string language)
    {
        texts.Clear();
        Language = language;
        Config config = Singleton<GameContext>.Instance.Config;
        JSONObject table = config.isInitialized ? config.GetLocalization(language) : null;
        if (table == null || !table.IsObject)
        {
            Debug.Log("Localization: no texts for '" + language + "'");
            return;
        }
        for (int i = 0; i < table.keys.Count; i++)
        {
            if (table.list[i].IsString)
            {
                texts[table.keys[i]] = table.list[i].str;
            }
        }
    }

    // The text for key, or null when the language has none.
    public static string Get(string key)
    {
        string text;
        return key != null && texts.TryGetValue(key, out text) ? text : null;
    }
}
