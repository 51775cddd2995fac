namespace Godfather
{
    // A goon shown in the squad that is not a real player (the tutorial's goons).
    public class FakeGoon
    {
        public string name;
        public string profileTexture;
        public int level;
        public int reputation;
        public int cashTax;
        public int chipsGift;

        public FakeGoon(string name, string profileTexture, int level, int reputation)
        {
            this.name = name;
            this.profileTexture = profileTexture;
            this.level = level;
            this.reputation = reputation;
        }
    }
}
