/// <summary>
/// Card kinds: AIController aims spells at enemies and places the others in its zone.
/// </summary>
public enum CardType
{
    Unit,
    Building,
    Spell
}
