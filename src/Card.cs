/*
 * Holds one player's copy of a card: level, count and unlock flags over a shared CardObject asset
 * that is loaded by id. Its factory methods instantiate a prefab variation and initialize its
 * stats with the card's level. AddCards caps the count at what is needed to reach max level, pays
 * out the surplus as cash, raises notifications and may unlock the card. Upgrade costs come from
 * UpgradeUtils tables keyed by rarity and target level. Serialize and Deserialize move the card's
 * state to and from JSON.
 */
using System;
using UnityEngine;

[Serializable]
public class Card
{
    public CardObject data;

    public string id = string.Empty;

    public int level = 1;                       // Current card level
    [Tooltip("Number of cards the player currently has")]
    public int count;                           // Current card count
    /// <summary>
    /// Reads and writes through data, so setting it changes the shared CardObject asset for every
    /// card using it.
    /// </summary>
    public CardType type                        // Card type
    {
        get
        {
            return data.type;
        }

        set
        {
            data.type = value;
        }
    }

    public bool unlocked;                       // Card unlocked status
    public bool justUnclocked;                  // Card unlocked but to stay "new card" status (for cards in a card lost)
    public bool enabled;                        // Availability of this card in the current game
    public bool isNew;

    public static Lockstep.Vector2d[] offsets =
        {
            new Lockstep.Vector2d(-1, 0), new Lockstep.Vector2d(1, 0),
            new Lockstep.Vector2d(-1, 2), new Lockstep.Vector2d(-1, -2),
            new Lockstep.Vector2d(1, 2), new Lockstep.Vector2d(1, -2),
            new Lockstep.Vector2d(2, 2), new Lockstep.Vector2d(2, -2),
            new Lockstep.Vector2d(2, 1), new Lockstep.Vector2d(2, -1),
            new Lockstep.Vector2d(-2, 1), new Lockstep.Vector2d(-2, -1)
        };

    /// <summary>
    /// cardId is assigned first, and Deserialize then reads "id" from cardData into the same field
    /// before loading the asset.
    /// </summary>
    public Card(string cardId, JSONObject cardData, bool enabled)
    {
        id = cardId;
        Deserialize(cardData);
        this.enabled = enabled;
    }

    public override string ToString()
    {
        return string.Format("[Card: id={0}, level={1}, count={2}, type={3}]", id, level, count, type);
    }

    public long GetSummonCost()
    {
        return data.summonCost;
    }

    public int GetNumUnitsToSpawn()
    {
        return data.numUnits;
    }

    public long GetDeployTime()
    {
        return data.deployTime;
    }

    public string GetName()
    {
        return data.title;
    }

    public Sprite GetIcon()
    {
        return data.icon;
    }

    /// <summary>
    /// Get the prefab of the card.
    /// </summary>
    /// <param name="variation">Variation index</param>
    /// <returns>Prefab</returns>
    public GameObject GetPrefab(int variation = 0)
    {
        // Wraps the index by the variation count. For example, with 3 variations, variation 4
        // picks index 1.
        variation %= data.variations.Length;
        return data.variations[variation];
    }

    /// <summary>
    /// Create a unit based on card type.
    /// </summary>
    /// <param name="variation">Variation index</param>
    /// <returns>Unit gameObject</returns>
    public GameObject CreateUnit(int variation = 0)
    {
        // The prefab must carry a Unit component. Its stats are initialized from the current
        // level.
        GameObject go = UnityEngine.Object.Instantiate(GetPrefab(variation));
        Unit u = go.GetComponent<Unit>();
        u.InitStats(level);
        return go;
    }

    /// <summary>
    /// Create a building.
    /// </summary>
    /// <returns>Building gameObject</returns>
    public GameObject CreateBuilding()
    {
        GameObject go = UnityEngine.Object.Instantiate(GetPrefab(0));
        Building building = go.GetComponent<Building>();
        building.InitStats(level);
        return go;
    }

    /// <summary>
    /// Create a spell gameObject.
    /// </summary>
    /// <returns></returns>
    public GameObject CreateSpell()
    {
        GameObject go = UnityEngine.Object.Instantiate(GetPrefab(0));
        Spell spell = go.GetComponent<Spell>();
        spell.InitStats(level);
        return go;
    }

    /// <summary>
    /// Add value to cards.
    /// </summary>
    /// <param name="value"></param>
    public void AddCards(int value)
    {
        // Captured before the count changes, so the Crew notification is added only on the change
        // from not upgradable to upgradable.
        bool prevCanUpgrade = CanUpgrade();

        count += value;
        // Example: at level 1 with rows needing 2 cards for level 2 and 4 for level 3, the cap is
        // 6. Holding 5 and adding 3 gives 8, so 2 extra cards become cash and count ends at 6.
        int countToMaxUpgrade = GetCountToMaxUpgrade();
        if (count > countToMaxUpgrade)
        {
            int extraCards = count - countToMaxUpgrade;
            count -= extraCards;

            GameContext.Instance.Player.AddCash(extraCards * UpgradeUtils.CardToCashConversion[data.rarity]);
        }

        if (!prevCanUpgrade && CanUpgrade() && GameContext.Instance.ui)
        { 
            GameContext.Instance.ui.GetMenuButtons().AddNotification(MenuButtons.MenuPages.Crew);
        }
        // Runs after the count is updated, so the first positive count unlocks the card.
        TryToUnlock();
    }

    /// <summary>
    /// Unlock the card.
    /// </summary>
    public void TryToUnlock()
    {
        // Unlocks only once. It resets the level to 1, marks the card new, logs analytics, records
        // CardCollection progress and refreshes the UI when there is one.
        if (!unlocked && count > 0)
        {
            unlocked = true;
            justUnclocked = true;
            isNew = true;
            level = 1;
            
            GameContext.Instance.GA.LogEvent(GAWrapper.EventCategory.Cards, "Collected", id, 1);
            ViceAchievements.Instance.RecordProgress(ViceAchievements.Type.CardCollection, new CardCollectionProgressValue(this));
            if (GameContext.Instance.ui)
            {
                GameContext.Instance.ui.SetUpdateCards();
                GameContext.Instance.ui.GetMenuButtons().UpdateNotifications();
            }
        }
        else
        {
            // Any call that does not unlock clears the just-unlocked mark.
            justUnclocked = false;
        }
    }

    /// <summary>
    /// Tries to upgrade the card.
    /// </summary>
    public void Upgrade()
    {
        // Assumes CanUpgrade is true and the cash is available. It removes the cards needed for
        // the next level, then raises the level.
        count -= GetUpgCount();
        ++level;

        Player player = GameContext.Instance.Player;
        // Read after the increment, so this is the same row GetUpgCount used for the card cost.
        UpgradeUtils.Upgrade upgrade = GetUpgrade(level);
        player.DeductCash(upgrade.reqCash);

        // Increase XP
        player.AddXp(upgrade.xpReward);
        GameContext.Instance.GA.LogEvent(GAWrapper.EventCategory.Cards, "Upgraded", id, 1);
        ViceAchievements.Instance.RecordProgress(ViceAchievements.Type.CardUpgrade, new CardCollectionProgressValue(this));
    }

    /// <summary>
    /// True only when a row exists for level+1 and count covers its reqCards. At max level it is
    /// false.
    /// </summary>
    public bool CanUpgrade(bool showIfNotEnough = false)
    {
        UpgradeUtils.Upgrade upgrade = GetUpgrade(level + 1);
        if (upgrade != null)
        {
            if (count >= upgrade.reqCards)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns 0 when no row exists for the next level.
    /// </summary>
    public int GetUpgCount()
    {
        int reqCards = 0;
        UpgradeUtils.Upgrade upgrade = GetUpgrade(level + 1);
        if (upgrade != null)
        {
            reqCards = upgrade.reqCards;
        }
        return reqCards;
    }

    /// <summary>
    /// Adds reqCards for each level from level+1 up to the first level with no row. At max level
    /// the result is 0, so AddCards converts every added card to cash.
    /// </summary>
    public int GetCountToMaxUpgrade()
    {
        int count = 0;

        int nextLevel = level + 1;
        UpgradeUtils.Upgrade upgrade = null;
        do
        {
            upgrade = GetUpgrade(nextLevel);
            if (upgrade != null)
            {
                count += upgrade.reqCards;
            }
            nextLevel++;
        }
        while (upgrade != null);

        return count;
    }

    /// <summary>
    /// Returns null when the rarity's table has no row for that level.
    /// </summary>
    public UpgradeUtils.Upgrade GetUpgrade(int nextLevel)
    {
        if (UpgradeUtils.UpgradeTables[data.rarity].ContainsKey(nextLevel))
        {
            return UpgradeUtils.UpgradeTables[data.rarity][nextLevel];
        }
        return null;
    }

    public bool IsMaxLevel()
    {
        return !UpgradeUtils.UpgradeTables[data.rarity].ContainsKey(level + 1);
    }

    public JSONObject Serialize()
    {
        JSONObject cardData = new JSONObject();
        cardData.AddField("id", id);
        cardData.AddField("level", level);
        cardData.AddField("count", count);
        cardData.AddField("unlocked", unlocked);
        // isNew is written only when true.
        if (isNew)
        {
            cardData.AddField("isNew", isNew);
        }

        return cardData;
    }

    private void Deserialize(JSONObject cardData)
    {
        cardData.GetField(ref id, "id");
        // The asset path is "Cards/" followed by the id read from the JSON.
        data = GSResources.Load("Cards/" + id) as CardObject;
        cardData.GetField(ref level, "level");
        cardData.GetField(ref count, "count");
        cardData.GetField(ref unlocked, "unlocked");
        cardData.GetField(ref isNew, "isNew");
    }
}
