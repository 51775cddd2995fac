/*
 * Holds the fixed definition of a card that Card instances share: type, rarity, text and
 * localization keys, icon, Lockstep fixed-point cost and deploy time, prefab variations, spawn
 * count, colors and spawn sound.
 */
using UnityEngine;

public class CardObject : ScriptableObject
{
    public CardType type;
    public DisplayType displayType;
    public Rarity rarity;
    public string title;
    public string description;
    public string titleKey;
    public string descriptionKey;
    public Sprite icon;
    public int city;

    /// <summary>
    /// summonCost and deployTime are Lockstep fixed-point longs that default to FixedMath.One.
    /// </summary>
    [Lockstep.FixedNumberAttribute(false, false, 0L, Lockstep.FixedMath.One)]
    public long summonCost = Lockstep.FixedMath.One;

    [Lockstep.FixedNumberAttribute(false, false, 0L, Lockstep.FixedMath.One)]
    public long deployTime = Lockstep.FixedMath.One;

    /// <summary>
    /// Must be non-empty, because Card.GetPrefab takes the index modulo its length.
    /// </summary>
    public GameObject[] variations = new GameObject[1];
    public int numUnits = 3;                    // Number of units to spawn when deploying

    [Tooltip("Comment for developers")]
    public string comment;

    public Color PSColor1;
    public Color PSColor2;
    public Color markerColor = Color.white;

    public SoundEvent spawnSound;
}
