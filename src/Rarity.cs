/// <summary>
/// Card rarities; config rarity strings parse onto these names case-insensitively.
/// </summary>
public enum Rarity
{
    Common,
    Rare,
    Epic,
    Legendary,
    Unique
}
