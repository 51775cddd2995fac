using System.Collections.Generic;

/// <summary>
/// Adds linked ids and game status to the base user data.
/// </summary>
public class FullUser : User
{
    public class IdData
    {
        public string Facebook { get; set; }
        public string Gamecenter { get; set; }
        public PushTokenData PushToken { get; set; }

        public class PushTokenData
        {
            public List<string> Identifiers { get; set; }
        }
    }

    public class GameData
    {
        public List<object> Powerups { get; set; }
        public List<object> Unlocks { get; set; }
        public int Coins { get; set; }
        public int Xp { get; set; }
    }

    public IdData Ids { get; set; }
    public GameData Data { get; set; }

    public override Dictionary<string, object> Serialize()
    {
        var data = base.Serialize();

        // Ids and PushToken must be non-null here. Deserialize always creates both.
        var ids = new Dictionary<string, object>();
        ids["facebook"] = Ids.Facebook;
        ids["gamecenter"] = Ids.Gamecenter;

        var pushTokens = new Dictionary<string, object>();
        pushTokens["identifiers"] = Ids.PushToken.Identifiers;
        ids["pushtokens"] = pushTokens;

        data["ids"] = ids;

        // Expects the base data to already contain a gamestatus dictionary. Otherwise the cast
        // gives null and the assignments throw.
        var gameStatus = data["gamestatus"] as Dictionary<string, object>;
        gameStatus["coins"] = Data.Coins;
        gameStatus["xp"] = Data.Xp;
        gameStatus["powerups"] = Data.Powerups;
        gameStatus["unlocks"] = Data.Unlocks;

        return data;
    }


    /// <summary>
    /// Only xp is restored from data. Coins, ids and the lists start empty or at their defaults.
    /// </summary>
    public override void Deserialize(Dictionary<string, object> data)
    {
        base.Deserialize(data);

        Ids = new IdData();
        Ids.PushToken = new IdData.PushTokenData();

        Data = new GameData();
        var gameStatus = data["gamestatus"] as Dictionary<string, object>;
        Data.Xp = (int)(long)gameStatus["xp"];

        Data.Powerups = new List<object>();
        Data.Unlocks =  new List<object>();

    }

}
