/*
 * ParseArenaTable fills the static list and the two special arenas from the config, and it must
 * run before any getter is used. Each later call replaces what the previous one loaded. Cities are
 * looked up by their index in Arenas.
 */
using System.Collections.Generic;
using LocalizedString;
using UnityEngine;

// The arenas of the config's "arenas" section: the versus cities in order of reputation, plus the
// deathmatch and the coop arena.
public static class ArenaUtil
{
    public class Arena
    {
        public string name;
        public int reputation;
        public string icon;
        public string prefab;

        public Sprite GetIcon()
        {
            return new Spritesheet(Spritesheet.Name.Background).GetSprite(icon);
        }
    }

    public static List<Arena> Arenas = new List<Arena>();

    private static Arena dmArena;
    private static Arena coopArena;

    public static void ParseArenaTable()
    {
        JSONObject config = Singleton<GameContext>.Instance.Config.GetArenasConfig();
        // Without a config, the arenas loaded earlier are kept as they are.
        if (config == null)
            return;

        Arenas.Clear();
        dmArena = null;
        coopArena = null;
        foreach (JSONObject a in config.list)
        {
            Arena arena = new Arena();
            arena.name = a["name"].str.T(a["name_key"].str);
            // The reputation is stored as a string and parsed here; a non-numeric value makes
            // int.Parse throw.
            arena.reputation = int.Parse(a["reputation"].str);
            arena.icon = a["icon"].str;
            arena.prefab = a["prefab"].str;

            // Any mode other than deathmatch or coop counts as a versus city, in config order. If
            // several entries share a special mode, the last one wins.
            string mode = a["mode"].str;
            if (mode == "deathmatch")
                dmArena = arena;
            else if (mode == "coop")
                coopArena = arena;
            else
                Arenas.Add(arena);
        }
    }

    public static Arena GetArena(int city)
    {
        // Indexes outside the list clamp to the first or last arena, so city 7 with 5 arenas gives
        // the fifth.
        return Arenas[Mathf.Clamp(city, 0, Arenas.Count - 1)];
    }

    public static string GetArenaPrefabPath(int city)
    {
        return "Prefabs/Arenas/" + GetArena(city).prefab;
    }

    public static Arena GetDMArena()
    {
        return dmArena;
    }

    public static Arena GetCoopArena()
    {
        return coopArena;
    }
}
