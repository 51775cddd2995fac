/*
 * Fills the level-up popup for a given level. For the main and side headquarters prefabs, it shows
 * hit points and damage as the level-boosted value before and after the new level. It also names
 * the game mode the level unlocks, and hides the unlock line when there is none.
 */
using System;
using LocalizedString;
using Lockstep;
using UnityEngine;
using UnityEngine.UI;

// Shown when the player reaches a level: the new level, what the headquarters and the towers gain,
// and the game mode the level unlocks.
public class LevelUpPopup : MonoBehaviour
{
    public static string pathToPrefabs = "Prefabs/Buildings/";

    public void UpdateInfo(int level)
    {
        transform.FindDeepChild("LevelText").GetComponent<Text>().text = level.ToString();
        UpdateBuilding(transform.FindDeepChild("HQStatisticsGrid"), "CrownBuilding", level);
        UpdateBuilding(transform.FindDeepChild("HQSideStatisticsGrid"), "SideCrownBuilding", level);

        Config config = Singleton<GameContext>.Instance.Config;
        string unlocked = string.Empty;
        // The defaults are levels 2 and 3 when the config has no value. If both modes unlock at
        // the same level, only Rumble is named.
        if (level == config.GetCustomInt("deathmatch_unlock_level", 2))
        {
            unlocked = "Rumble unlocked!".T("LEVEL_UP_DEATHMATCH_UNLOCKED");
        }
        else if (level == config.GetCustomInt("coop_unlock_level", 3))
        {
            unlocked = "Co-op unlocked!".T("LEVEL_UP_COOP_UNLOCKED");
        }
        Text unlockText = transform.FindDeepChild("UnlockText").GetComponent<Text>();
        unlockText.text = unlocked;
        // An empty text hides the line.
        unlockText.gameObject.SetActive(unlocked.Length > 0);
    }

    private static void UpdateBuilding(Transform grid, string prefab, int level)
    {
        // The stats come from the loaded prefab, not from a building in a match.
        CrownBuilding building = GSResources.Load<GameObject>(pathToPrefabs + prefab).GetComponent<CrownBuilding>();
        SetStat(grid.Find("Hitpoints/ValueText"), building.GetMaxHealth(), level);
        SetStat(grid.Find("Damage/ValueText"), building.GetComponent<AttackModule>().damage, level);
    }

    // "before > after": the stat at the previous level and at this one.
    private static void SetStat(Transform text, long value, int level)
    {
        // At level 5, this shows the value boosted for level 4, then for level 5; level 1 compares
        // level 0 with level 1.
        text.GetComponent<Text>().text = Boosted(value, level - 1) + " > " + Boosted(value, level);
    }

    private static string Boosted(long value, int level)
    {
        // The fixed-point value is turned into a float and rounded to a whole number; Math.Round
        // sends exact halves to the even neighbour.
        return Math.Round((double)FixedMath.ToFloat(MapObject.BoostByLevel(value, level))).ToString();
    }
}
