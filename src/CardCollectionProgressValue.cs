// A card collected or upgraded; it counts with the level the card has reached.
public class CardCollectionProgressValue : IAchievementProgressValue
{
    public Card card;

    public CardCollectionProgressValue(Card card)
    {
        this.card = card;
    }

    public int GetAmount()
    {
        return card.level;
    }
}
