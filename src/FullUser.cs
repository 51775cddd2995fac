/*
 * Extends User with linked account ids, push token identifiers and game data such as coins, xp,
 * powerups and unlocks. Serialize builds on the base dictionary, adds an "ids" entry and writes
 * into the "gamestatus" dictionary that the base output already holds. Deserialize rebuilds the
 * nested objects from the same keys after the base has read its part.
 */
using System.Collections.Generic;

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
        // Needs Ids, Ids.PushToken and Data to be set, and base.Serialize must put a Dictionary
        // under "gamestatus". Otherwise a null is dereferenced.
        var data = base.Serialize();

        var ids = new Dictionary<string, object>();
        ids["facebook"] = Ids.Facebook;
        ids["gamecenter"] = Ids.Gamecenter;

        var pushTokens = new Dictionary<string, object>();
        pushTokens["identifiers"] = Ids.PushToken.Identifiers;
        ids["pushtokens"] = pushTokens;

        data["ids"] = ids;

        var gameStatus = data["gamestatus"] as Dictionary<string, object>;
        gameStatus["coins"] = Data.Coins;
        gameStatus["xp"] = Data.Xp;
        gameStatus["powerups"] = Data.Powerups;
        gameStatus["unlocks"] = Data.Unlocks;

        return data;
    }


    /// <summary>
    /// Restores what Serialize writes: the linked ids and push tokens, coins, xp and the lists.
    /// </summary>
    public override void Deserialize(Dictionary<string, object> data)
    {
        base.Deserialize(data);

        Ids = new IdData();
        Ids.PushToken = new IdData.PushTokenData();
        // Every key read here must exist, or the dictionary indexer throws KeyNotFoundException.
        var ids = data["ids"] as Dictionary<string, object>;
        Ids.Facebook = ids["facebook"] as string;
        Ids.Gamecenter = ids["gamecenter"] as string;
        var pushTokens = ids["pushtokens"] as Dictionary<string, object>;
        // The identifiers arrive as List<object>. Entries that are not strings become null, and a
        // missing or non-list value leaves Identifiers null.
        Ids.PushToken.Identifiers = (pushTokens["identifiers"] as List<object>)?.ConvertAll(id => id as string);

        Data = new GameData();
        var gameStatus = data["gamestatus"] as Dictionary<string, object>;
        // The boxed value is unboxed as long and then narrowed to int, so a boxed int or double
        // throws InvalidCastException.
        Data.Coins = (int)(long)gameStatus["coins"];
        Data.Xp = (int)(long)gameStatus["xp"];

        Data.Powerups = gameStatus["powerups"] as List<object>;
        Data.Unlocks = gameStatus["unlocks"] as List<object>;

    }

}
