/*
 * Holds the achievement list, loaded from the "Data/achievements" resource only when its checksum
 * matches. Initialize must run before anything else, because isLoaded gates recording and saving.
 * RecordProgress updates one achievement and forwards its tier-1 progress to ViceSocial.
 * SilentReward grants any unclaimed rewards for tiers already reached. Serialize and Deserialize
 * save and restore per-achievement state by array position.
 */
using System.Collections.Generic;
using UnityEngine;

public class ViceAchievements : Singleton<ViceAchievements>
{
    /// <summary>
    /// A value is cast to an index into achievements, so the config's order must match this enum's
    /// order.
    /// </summary>
    public enum Type
    {
        MatchWin,
        SlotsSpin,
        CardUpgrade,
        WinStreak,
        CardCollection,
        SafeOpening,
        GoonCount,
        CardGift,
        CardExchange,
        ReputationDuel,
        ReputationRumble,
        ReputationCoop,
    }

    public struct Tiers
    {
        public string description;
        public int chips;
        public int experience;
    }

    public Achievement[] achievements;

    public ViceAchievements()
    {
        isLoaded = false;
    }

    public bool isLoaded { get; private set; }

    public void Initialize()
    {
        // Clearing isLoaded first means a failed reload disables recording and saving.
        isLoaded = false;
        LoadAchievements();
    }

    public void SilentReward()
    {
        Player player = GameContext.Instance.Player;

        for (int type = 0; type < achievements.Length; ++type)
        {
            // The reached tiers are those below skulls, capped by the tier count. For example,
            // skulls 2 with 3 tiers covers tiers 0 and 1.
            for (int tier = 0; tier < achievements[type].skulls && tier < achievements[type].tiers.Length; ++tier)
            {
                string achievementId = achievements[type].GetAchievementId(tier);
                if (!player.IsAchievementRewarded(achievementId))
                {
                    // Rewards are keyed by achievement id on the player, so repeated calls skip
                    // tiers already paid.
                    player.GiveAchievementReward(achievementId, achievements[type].tiers[tier].chips, achievements[type].tiers[tier].experience);
                }
            }
        }

        if (GameContext.Instance.ui != null)
        {
            GameContext.Instance.ui.Refresh();
        }
    }

    public string GetAchievementName(string achievementId)
    {
        for (int type = 0; type < achievements.Length; ++type)
        {
            for (int tier = 0; tier < achievements[type].skulls && tier < achievements[type].tiers.Length; ++tier)
            {
                // Only ids of reached tiers match; anything else returns an empty string.
                if (string.Equals(achievements[type].GetAchievementId(tier), achievementId))
                {
                    return achievements[type].name;
                }
            }
        }

        return string.Empty;
    }

    public void RecordProgress(Type type, IAchievementProgressValue progressValue)
    {
        if (isLoaded)
        {
            achievements[(int)type].RecordProgress(progressValue);
            // Reads tiers[1], so every achievement needs at least two tiers.
            ViceSocial.Instance.RecordProgress(type, achievements[(int)type].tiers[1].progress.GetProgress());
        }
    }

    public JSONObject Serialize()
    {
        if(isLoaded)
        {
            // Entries are written in achievements order, which Deserialize relies on to match them
            // back.
            JSONObject json = new JSONObject(JSONObject.Type.ARRAY);

            for (int i = 0; i < achievements.Length; ++i)
            {
                json.Add(achievements[i].Serialize());
            }
            
            return json;
        }

        return null;
    }

    public void Deserialize(JSONObject json)
    {
        List<JSONObject> list = json.list;
        // Pairs entries by index and stops at the shorter of the two lists. Nothing happens when
        // achievements is null.
        for (int i = 0; achievements != null && i < list.Count && i < achievements.Length; ++i)
        {
            achievements[i].Deserialize(list[i]);
        }
    }

    private void LoadAchievements()
    {
        var resource = GSResources.Load<TextAsset>("Data/achievements");

        if (resource != null)
        {
            JSONObject json = new JSONObject(resource.text);

            if (IsConfigValid(json))
            {
                List<JSONObject> list = json["achievements"].list;
                // Creates new Achievement objects, so state restored earlier is lost. Deserialize
                // must therefore follow Initialize.
                achievements = new Achievement[list.Count];
                for (int i = 0; i < list.Count; ++i)
                {
                    achievements[i] = new Achievement();
                    achievements[i].LoadConfig(list[i]);
                }

                isLoaded = true;
            }
        }
    }

    private bool IsConfigValid(JSONObject json)
    {
        if (json.HasField("achievements") && json.HasField("checksum"))
        {
            // The checksum field is removed before hashing, because the expected hash covers the
            // JSON without it. This mutates the parsed object.
            var secret = json.GetField("checksum").str;
            json.RemoveField("checksum");

            // A fixed salt string is appended to the serialized JSON, and the hash of the result
            // must equal the stored checksum.
            var data = json.ToString() + "CHECKSUM_SALT_PLACEHOLDER";
            return data.ToHash() == secret;
        }

        return false;
    }
}
