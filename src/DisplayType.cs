// How a card is drawn; src/ names no value, so every card keeps the default.
public enum DisplayType
{
}
