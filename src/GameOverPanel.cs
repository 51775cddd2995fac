/*
 * Show builds the panel under the scene's Canvas. ApplyResult then changes and saves the player
 * before UpdatePanel runs, because the panel reads the cash and safe stored on the player. The
 * static gameOverPanel points at the live panel until OnContinue clears it. Doubling goes through
 * the video: OnDoubleReward starts it, and UpdateDoubleReward adds the same cash once more.
 */
using UnityEngine;
using UnityEngine.UI;

// The match's result after a battle (or, in the menu, of a match that ended while the player was
// away). Show applies it to the player: an online match's skulls, rating and won safe, the cash for
// the first wins of the day; a won tutorial battle completes that part and gives its safe.
// Continue returns to the menu, where MatchRewardsVisuals flies the rewards in.
public class GameOverPanel : MonoBehaviour
{
    public static GameOverPanel gameOverPanel;

    private JSONObject matchData;
    private int playerId;
    private bool online;
    private bool doubled;

    public static void Show(JSONObject match, bool isOnline, MatchController.MatchType matchType)
    {
        GameObject canvas = GameObject.Find("Canvas");
        GameObject prefab = GSResources.Load<GameObject>("Prefabs/UI/Battle/GameOverPanel");
        gameOverPanel = Instantiate(prefab, canvas.transform, false).GetComponent<GameOverPanel>();
        gameOverPanel.ApplyResult(match, isOnline, matchType);
        gameOverPanel.UpdatePanel();
    }

    private void ApplyResult(JSONObject match, bool isOnline, MatchController.MatchType matchType)
    {
        Player player = Singleton<GameContext>.Instance.Player;
        online = isOnline;
        // The last-match rewards are cleared first so values from an earlier match never show.
        // Offline matches other than a won tutorial battle keep them at zero and null.
        player.cashGotLastMatch = 0;
        player.chipsGotLastMatch = 0;
        player.safeGotLastMatch = null;

        // An online result carries its match data compressed in the "data" string, while an
        // offline match is the data itself.
        matchData = isOnline ? JSONObject.Create(NetworkUtils.Decompress(match["data"].str)) : match;
        playerId = player.GetPlayerIdFromMatch(matchData);

        if (isOnline)
        {
            // Rewards are read from the outer match object, not from the decompressed data.
            player.safeGotLastMatch = player.ReceiveRewardsFromMatch(match);
            if (HasWon())
            {
                GiveVictoryCash(player);
            }
        }
        else if (matchType == MatchController.MatchType.Ftue && HasWon())
        {
            CompleteTutorialBattle(player);
        }
        player.SaveState();
    }

    // Config "victory_cash_amount" cash for each of the first "victory_cash_per_day" wins of a day.
    private static void GiveVictoryCash(Player player)
    {
        Config config = Singleton<GameContext>.Instance.Config;
        int wonToday = player.GetNumVictoryCash();
        // Example with the fallbacks 10 and 20: a player with 10 wins today gets nothing, and a
        // player with 2 wins gets 20 cash and the count becomes 3.
        if (wonToday >= config.GetCustomInt("victory_cash_per_day", 10))
        {
            return;
        }
        int cash = config.GetCustomInt("victory_cash_amount", 20);
        player.AddCash(cash);
        // cashGotLastMatch is the value that the panel and the doubling read.
        player.numVictoryCash = wonToday + 1;
        player.lastVictoryCashCollection = Singleton<GameContext>.Instance.Time;
        player.cashGotLastMatch = cash;
    }

    // The tutorial battle just won is the first one not completed (as FtueFlow.StartBattle picks it).
    private static void CompleteTutorialBattle(Player player)
    {
        FtueFlow ftue = Singleton<FtueFlow>.Instance;
        FtueFlow.FtuePart[] battles = { FtueFlow.FtuePart.Battle1, FtueFlow.FtuePart.Battle2, FtueFlow.FtuePart.Battle3 };
        // The battle's position gives the safe index: the first uncompleted battle i receives
        // tutorial safe i, and only that part is completed.
        for (int i = 0; i < battles.Length; i++)
        {
            if (!ftue.IsCompleted(battles[i]))
            {
                player.safeGotLastMatch = player.safeController.ReceiveTutorialSafe(i);
                ftue.CompletePart(battles[i]);
                return;
            }
        }
    }

    private bool HasWon()
    {
        Player player = Singleton<GameContext>.Instance.Player;
        MatchController.GameResult result = (MatchController.GameResult)(int)matchData["result"].n;
        // Coop and the other types use different win rules on the player, both using the seat
        // taken from the match data.
        if ((MatchController.GameType)(int)matchData["type"].n == MatchController.GameType.Coop)
        {
            return player.HasWonCoopMatch(result, playerId);
        }
        return player.HasWonMatch(result, playerId);
    }

    private void UpdatePanel()
    {
        MatchController.GameResult result = (MatchController.GameResult)(int)matchData["result"].n;
        // A draw of either size shows only when the match is not won, since won is checked first.
        bool draw = result == MatchController.GameResult.Draw1v1 || result == MatchController.GameResult.Draw2v2;
        bool won = HasWon();
        transform.FindDeepChild("ResultText").GetComponent<Text>().text = won ? "Victory!".T("GAME_OVER_VICTORY")
            : draw ? "Draw!".T("GAME_OVER_DRAW") : "Defeat!".T("GAME_OVER_DEFEAT");
        AudioManager.Instance.PlaySound(won ? AudioManager.SoundClip.MatchVictory
            : draw ? AudioManager.SoundClip.MatchDraw : AudioManager.SoundClip.MatchLoss);

        JSONObject names = matchData["player_names"];
        // One name goes to each seat's Player0Name, Player1Name and so on, so the prefab needs one
        // child per seat.
        for (int i = 0; i < names.Count; i++)
        {
            transform.FindDeepChild("Player" + i + "Name").GetComponent<Text>().text = names.list[i].str;
        }

        // Skulls are indexed by seat and shown only when positive. Offline matches show none.
        int skulls = online ? (int)matchData["skulls"].list[playerId].n : 0;
        ShowValue("Skulls", skulls > 0, "+" + skulls);
        int rating = online ? ReceivedRating() : 0;
        // Rating shows for every online match, with a plus sign for zero or gains, for example
        // "+0" or "-12".
        ShowValue("Reputation", online, (rating >= 0 ? "+" : "") + rating);
        UpdateCash();

        Safe safe = Singleton<GameContext>.Instance.Player.safeGotLastMatch;
        Transform safeIcon = transform.FindDeepChild("Safe");
        safeIcon.gameObject.SetActive(safe != null);
        if (safe != null)
        {
            safeIcon.GetComponent<Image>().sprite = new Spritesheet(Spritesheet.Name.UI).GetSprite(SafeBase.Icons[safe.type]);
        }
    }

    private int ReceivedRating()
    {
        string userId = Singleton<GameContext>.Instance.Network.GetCredentials().userid;
        // Finds the entry whose userid matches this device's credentials. With no match, 0 is
        // shown.
        foreach (JSONObject entry in matchData["playersResult"].list)
        {
            if (entry["userid"].str == userId)
            {
                return (int)entry["receivedRating"].n;
            }
        }
        return 0;
    }

    private void UpdateCash()
    {
        int cash = Singleton<GameContext>.Instance.Player.cashGotLastMatch;
        ShowValue("Cash", cash > 0, "+" + cash);
        TapjoyManager tapjoy = Singleton<GameContext>.Instance.tapjoyManager;
        // The double button needs cash, no earlier doubling, and a ready video placement.
        transform.FindDeepChild("DoubleRewardButton").gameObject.SetActive(cash > 0 && !doubled && tapjoy != null
            && tapjoy.IsPlacementReady(tapjoy.doubleMatchRewardsPlacement));
    }

    private void ShowValue(string group, bool show, string value)
    {
        // The group's ValueText is set even when the group is hidden.
        transform.FindDeepChild(group).gameObject.SetActive(show);
        transform.FindDeepChild(group + "/ValueText").GetComponent<Text>().text = value;
    }

    // The video that doubles the match's cash; TapjoyManager calls UpdateDoubleReward when watched.
    public void OnDoubleReward()
    {
        TapjoyManager tapjoy = Singleton<GameContext>.Instance.tapjoyManager;
        tapjoy.ShowPlacement(tapjoy.doubleMatchRewardsPlacement);
    }

    public void UpdateDoubleReward()
    {
        Player player = Singleton<GameContext>.Instance.Player;
        if (doubled || player.cashGotLastMatch <= 0)
        {
            return;
        }
        // doubled is set first, so a repeated callback adds nothing. Adding cashGotLastMatch again
        // and then doubling it keeps the stored value equal to the total given.
        doubled = true;
        player.AddCash(player.cashGotLastMatch);
        player.cashGotLastMatch *= 2;
        player.SaveState();
        UpdateCash();
    }

    public void OnContinue()
    {
        UI ui = Singleton<GameContext>.Instance.ui;
        // With a UI present, the panel closes in place and the rewards animation launches. Without
        // one, the menu scene loads.
        if (ui)
        {
            gameOverPanel = null;
            Destroy(gameObject);
            ui.Refresh();
            ui.GetComponentInChildren<MatchRewardsVisuals>().Launch();
        }
        else
        {
            Singleton<GameContext>.Instance.Startup.LoadMenuScene();
        }
    }
}
