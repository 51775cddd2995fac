/*
 * Maps each Rarity to a fixed UI colour, a localised display name and the sprite name of its paper
 * background. BasicCardInfo and CardShop read these.
 */
using System.Collections.Generic;
using LocalizedString;
using UnityEngine;

// Colours, names and paper backgrounds of the card rarities.
public static class CardDisplayUtil
{
    private static readonly Dictionary<Rarity, Color> rarityColors = new Dictionary<Rarity, Color>()
    {
        { Rarity.Common, new Color(0.62f, 0.76f, 0.85f) },
        { Rarity.Rare, new Color(1f, 0.6f, 0.12f) },
        { Rarity.Epic, new Color(0.72f, 0.32f, 0.92f) },
        { Rarity.Legendary, new Color(1f, 0.84f, 0.2f) },
        { Rarity.Unique, new Color(0.9f, 0.2f, 0.22f) }
    };

    public static Color GetRarityColor(Rarity rarity)
    {
        // A rarity that has no entry in the table throws KeyNotFoundException.
        return rarityColors[rarity];
    }

    public static string GetRarityName(Rarity rarity)
    {
        // For Rarity.Epic this passes the text "Epic" with the key "RARITY_EPIC".
        return rarity.ToString().T("RARITY_" + rarity.ToString().ToUpper());
    }

    // Sprite name in the Cards sheet, for example "card_paper_epic".
    public static string GetPaperBackground(this Rarity rarity)
    {
        return "card_paper_" + rarity.ToString().ToLower();
    }
}
