/*
 * Keeps one player's saved progress: currencies, skulls, XP and level, per-mode reputation and
 * city, cards and decks, friend invites, rewarded achievements and play-time counters.
 * InitializeData builds default decks and level tables, reads config tables, loads the saved JSON
 * through Deserialize, then settles city, A/B group and unlock state before the first SaveState
 * push. Gameplay calls such as AddXp, AddReputation, SetReputation and ReceiveRewardsFromMatch
 * change the fields and then run CheckLevelUp or CheckReputation to keep level and city
 * consistent. SaveState does nothing until initialization has finished; after that it sends the
 * full Serialize output to the network. Several methods also read or write shared singletons such
 * as FtueFlow, ViceAchievements and GameContext.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using LocalizedString;

[System.Serializable]
public class Player {

	public static int _UNLOCK_LEVEL;
	
	/// <summary>
	/// Reputation margin below the current city's entry value that CheckReputation allows before it
	/// moves the player down a city.
	/// </summary>
	public static int _REPUTATION_TRESHOLD = 50;

	public string name;
	public int cash;
	public int chips;
	public int greenChips;
	/// <summary>
	/// Capped at 10 by AddSkulls, and raised there only while the skull safe is locked.
	/// </summary>
	public int skulls;
	/// <summary>
	/// The part of the last AddSkulls call that actually raised skulls.
	/// </summary>
	public int delayedSkulls;
	public int level;
	public int xp;
	public int reputation;
	public int reputationCoop;
	public int reputationDm;
	public int highestRep;
    public int highestDmRep;
    public int highestCoopRep;
    public int currentCity;
	/// <summary>
	/// Set by CheckReputation when the city moves. CheckForCityChange clears it after it shows the
	/// city list.
	/// </summary>
	public bool cityChanged;
	public int wins;
	public int fakeMatches;
	public int fakeMatchWins;
    public bool deathmatchUnlocked = false;
    public bool coopUnlocked = false;
	public int cashGotLastMatch;
	public int chipsGotLastMatch;
	public Safe safeGotLastMatch;

	public int sentCardsTimestamp = 0;

	/// <summary>
	/// Whole seconds of real time played across sessions. Every read folds in the time elapsed
	/// since the previous read, so reading it also updates the stored total.
	/// </summary>
	public int OverallGameTime
	{
		get
		{
			// Real time elapsed since the last accounting point. The point then moves forward by
			// that same amount, so the next read counts only newer time.
			float sessionTimeSinceAccounted = Time.realtimeSinceStartup - sessionTimeAccounted;
			sessionTimeAccounted += sessionTimeSinceAccounted;
			overallGameTime += Mathf.FloorToInt (sessionTimeSinceAccounted);

			return overallGameTime;
		}
		set
		{
			// Deserialize assigns the saved total through this setter, which also resets the
			// accounting point to the current realtime.
			sessionTimeAccounted = Time.realtimeSinceStartup;
			overallGameTime += (value + Mathf.FloorToInt(sessionTimeAccounted));
		}
	}
	private int overallGameTime;
	private float sessionTimeAccounted;
	/// <summary>
	/// Set outside this class; GameSessionTime measures from it.
	/// </summary>
	public float gameSessionStarted;

	public int GameSessionTime
	{
		get
		{
			// Truncates to whole seconds since gameSessionStarted.
			return (int)(Time.realtimeSinceStartup - gameSessionStarted);
		}
	}

	/// <summary>
	/// Keyed by card id. DeserializeCards fills it, and Serialize and SwapDisabledCards look up
	/// every deck id in it.
	/// </summary>
	public Dictionary<string, Card> cards = new Dictionary<string, Card>();

	/// <summary>
	/// Three decks of eight card ids each; activeDeck chooses the row used by PushToDeck and the
	/// currentDeck export.
	/// </summary>
	public string[,] decks = new string[3, 8];
	public string[] defaultDeck;
	/// <summary>
	/// Indexed by the current level. A value of 0 marks the cap where CheckLevelUp stops.
	/// </summary>
	public int[] defaultLevelRequirements;
	public int lastFreeGreenChipsCollection;
	public int lastDoubleSlotsRewardTimestamp;

	public int lastVictoryCashCollection;
	public int numVictoryCash;

	[Tooltip("The index of the current selected deck")]
	public int activeDeck = 0;

	public SafeController safeController = new SafeController();

	public ShopHelper shopHelper = new ShopHelper();

	public GodfatherUtil gf = new GodfatherUtil();

	public string activeMatchId = string.Empty;
	public MatchController.GameType activeGameType = MatchController.GameType.None;
	public PendingMatchResults pendingMatchResults;

	public InfoStats infoStats = new InfoStats();

	public bool isIntroPlayed;

	public Vector2 lastLocation = Vector2.zero;

	public bool shouldRecordMatch = false;

	public bool isLeaderboardsShining = false;

	public int loginConsecutiveDays;
	public int loginLastDay;
	public bool hasClaimedPortraitChips;

	[UnityEngine.HideInInspector] public bool isCoOpUnlocked;
	[UnityEngine.HideInInspector] public bool isDeathmatchUnlocked;

	private bool initialized = false;

	/// <summary>
	/// Loaded from the save. Serialize always writes true, so any state that this class has saved
	/// loads back as an old user.
	/// </summary>
	private bool oldUser;
    private MatchController.AIDifficultyABTest aiDifficultyABTest = MatchController.AIDifficultyABTest.NotInitialized;
    private List<string> friendInvites = new List<string>();
	private List<string> rewardedFriendInvites = new List<string>();
	private List<string> rewardedAchievements = new List<string>();

	/// <summary>
	/// Rolling window of recent fake-match results, used for GetFakeMatchWinRatio.
	/// </summary>
	private List<bool> rollingFakeMatchResults = new List<bool>();

	/// <summary>
	/// Card id to total use count. It is persisted under usedCards and drives GetFavoriteCardName.
	/// </summary>
	private Dictionary<string, int> cardsUsed = new Dictionary<string, int>();

	private int numReducedTimeSafes = 0;

	public Player()
	{
		cash = 888888888;
		chips = 888888888;
		greenChips = 888888888;
		// Level starts at 1, so the first XP target is defaultLevelRequirements[1].
		level = 1;
	}

	public void InitializeData(JSONObject data)
	{
		// Placeholder name; the Deserialize call below overwrites it whenever the save has a name
		// field.
		name = "Player" + UnityEngine.Random.Range(100, 999);

		// Must run before Deserialize, because deck slots missing from the save fall back to
		// defaultDeck.
		InitDefaultDeck();
		InitDefaultLevels();

		Singleton<ViceSocial>.Instance.Init();
		Singleton<ViceAchievements>.Instance.Initialize();

		// Parses the arena, upgrade and safe tables before Deserialize. DeserializeCards,
		// CheckReputation and GetCityFromReputation all read ArenaUtil.Arenas and the card config.
		ReadConfigs();
		Deserialize(data);
		Singleton<ViceAchievements>.Instance.SilentReward();

		if (Singleton<FtueFlow>.Instance.IsFtueFinished())
		{
			// A player who has finished the FTUE starts from city 1; the CheckReputation call
			// below then moves the city to match their reputation.
			currentCity = 1;
		}

		// Passes false so any city change caused by loading is not animated later by
		// CheckForCityChange.
		CheckReputation(false);

        // The group is drawn only when the save has none, so a player keeps the same group across
        // loads. Old users are kept out of the split, and new users get Easy when Random.value is
        // 0.5 or less and Hard otherwise.
        if (aiDifficultyABTest == MatchController.AIDifficultyABTest.NotInitialized)
        {
            if (oldUser)
            {
                aiDifficultyABTest = MatchController.AIDifficultyABTest.OldUser;
            }
            else
            {
                aiDifficultyABTest = UnityEngine.Random.value <= 0.5f ? MatchController.AIDifficultyABTest.Easy : MatchController.AIDifficultyABTest.Hard;
            }
        }

		// Set before SaveState, which does nothing while this flag is false.
		initialized = true;

		if (Singleton<FtueFlow>.Instance.IsCompleted(FtueFlow.FtuePart.Slots))
		{
			Singleton<NotificationCenter>.Instance.RegisterForNotifications();
		}

		Singleton<GameContext>.Instance.Network.gfNetwork.GetGangInfo(null);
		Singleton<GameContext>.Instance.Network.gfNetwork.GetChatMessages(null);

		Singleton<GameContext>.Instance.Network.tapjoyNetwork.GetTapjoyCurrency();

		SaveState();

		List<GAWrapper.CustomDimension> dims = new List<GAWrapper.CustomDimension>();
        // Only Easy and Hard players report custom dimension 1; OldUser players log no dimensions.
        if (aiDifficultyABTest != MatchController.AIDifficultyABTest.OldUser)
		{
            string abTestString = aiDifficultyABTest == MatchController.AIDifficultyABTest.Hard ? "HARD" : "EASY";
			dims.Add(new GAWrapper.CustomDimension(1, abTestString));
		}

		if (dims.Count > 0)
		{
			Singleton<GameContext>.Instance.GA.LogCustomDimensions(dims);
		}
	}

	public bool IsInitialized()
	{
		return initialized;
	}

	/// <summary>
	/// Does nothing before InitializeData finishes, so a partly loaded state is never pushed.
	/// </summary>
	public void SaveState()
	{
		if (!initialized)
		{
			return;
		}

		JSONObject dataJson = Serialize();

		Singleton<GameContext>.Instance.Network.PushState(dataJson);
	}

	public void AddCash(int amount)
	{
		cash += amount;
	}

	/// <summary>
	/// The check only logs an error; the amount is subtracted anyway. Callers check HaveCash first
	/// to keep cash from going negative.
	/// </summary>
	public void DeductCash(int amount)
	{
		if(amount > cash)
		{
			Debug.LogError ("Not enough cash!");
		}
		cash -= amount;
	}

	public int GetCash()
	{
		return cash;
	}

	public bool HaveCash(int amount)
	{
		return cash >= amount;
	}

    /// <summary>
    /// Hands the check to ShopHelper, which receives the showNotEnough flag.
    /// </summary>
    public bool HaveCash(int amount, bool showNotEnough)
    {
        return shopHelper.HaveCash(amount, showNotEnough);
    }

	public void AddChips(int amount)
	{
		chips += amount;
	}

	/// <summary>
	/// Like DeductCash, a shortfall only logs an error before the subtraction.
	/// </summary>
	public void PayChips(int amount)
	{
		if(amount > chips)
		{
			Debug.LogError ("Not enough chips!");
		}
		chips -= amount;
	}

	public bool HaveChips(int amount)
	{
		return chips >= amount;
	}

    public bool HaveChips(int amount, bool showNotEnough)
    {
		return shopHelper.HaveChips(amount, showNotEnough);
    }

	public void AddGreenChips(int amount)
	{
		greenChips += amount;
	}

	/// <summary>
	/// Has no balance check; callers use HaveGreenChips first.
	/// </summary>
	public void PayGreenChips(int amount)
	{
		greenChips -= amount;
	}

	public bool HaveGreenChips(int amount)
	{
		return greenChips >= amount;
	}

	/// <summary>
	/// Adds skulls only while the skull safe is locked, up to a cap of 10, and records the actual
	/// gain in delayedSkulls. Example: with 8 skulls and amount 5 the total caps at 10 and
	/// delayedSkulls starts at 5; since 10 − 5 &lt; 8, it drops to 2. If the safe is not locked,
	/// skulls stays at 8 and delayedSkulls ends at 0.
	/// </summary>
	public void AddSkulls(int amount)
	{
		int prevSkulls = skulls;

		// Prevent from getting skulls if there is no skull safe.
		if (safeController.skullSafe != null && safeController.skullSafe.status == Safe.Status.Locked)
		{
			skulls = Mathf.Min(skulls + amount, 10);
		}
		// Negative amounts give no delayed skulls.
		delayedSkulls = Mathf.Max(amount, 0);

		// Clamp delayed skulls.
		if (delayedSkulls > skulls)
		{
			delayedSkulls = skulls;
		}
		if (skulls - delayedSkulls < prevSkulls)
		{
			delayedSkulls = skulls - prevSkulls;
		}

        if (Singleton<GameContext>.Instance.ui)
        {
            Singleton<GameContext>.Instance.ui.Refresh(UI.RefreshTypes.Safes);
        }
	}

	/// <summary>
	/// Adds to Versus reputation. When the running maximum rises, it logs any crossed multiple of
	/// 25, logs a newly reached city, and records the highest rating. CheckReputation then moves
	/// currentCity to match.
	/// </summary>
	public void AddReputation(int amount)
	{
        reputation += amount;
		if(reputation > highestRep)
		{
            LogReputation(highestRep, reputation, "Reputation Versus Timing");

            // Compares the city for the old and new maximum, so the city unlock event fires only
            // the first time a city is reached.
            int oldCityFromRep = GetCityFromReputation(highestRep);

			highestRep = reputation;

            int newCityFromRep = GetCityFromReputation(highestRep);
            if (oldCityFromRep != newCityFromRep)
            {
                Singleton<GameContext>.Instance.GA.LogEvent(GAWrapper.EventCategory.City, "Unlocked", ArenaUtil.Arenas[newCityFromRep].name, 0);
            }

            Singleton<ViceSocial>.Instance.RecordHighestRating();
		}
		CheckReputation();

        if (Singleton<GameContext>.Instance.ui)
        {
            Singleton<GameContext>.Instance.ui.Refresh(UI.RefreshTypes.Reputation);
        }
    }

    void LogReputation(int highRep, int currRep, string category)
    {
        // Logs a timing event only when a multiple of 25 lies above the old value and at or below
        // the new one. The value is shown zero-padded, e.g. reputation_0125.
        KeyValuePair<bool, int> toLog = CrossedReputation(highRep, currRep, 25);
        if (toLog.Key == true)
        {
            string repString = String.Format("reputation_{0:0000}", toLog.Value);
            Singleton<GameContext>.Instance.GA.LogTiming(category, OverallGameTime, "Reached", repString);
        }
    }

    /// <summary>
    /// Finds the highest multiple of threshold at or below newRep and reports whether oldRep was
    /// below it. Example with threshold 25 and newRep 130: 130 % 25 = 5, so the rounded value is
    /// 150, and thresholdToLog = 25 × (6 − 1) = 125. With oldRep 110 the result is (true, 125).
    /// With newRep 125 the rounded value is also 150, which again gives 125.
    /// </summary>
    KeyValuePair<bool, int> CrossedReputation(int oldRep, int newRep, int threshold)
    {
        int newRepRounded = threshold - (newRep % threshold) + newRep;
        int thresholdToLog = threshold * (newRepRounded / threshold - 1);

        bool shouldLog = oldRep < thresholdToLog && thresholdToLog <= newRep ? true : false;
        return new KeyValuePair<bool, int>(shouldLog, thresholdToLog);
    }

    /// <summary>
    /// Sets the reputation of the given mode outright, which is how match results arrive. Only
    /// Versus affects the city and city unlock logging. Deathmatch and Coop just track their own
    /// maximum and log crossed multiples of 25.
    /// </summary>
    public void SetReputation(int amount, MatchController.GameType gameType = MatchController.GameType.Versus)
    {
        if (gameType == MatchController.GameType.Versus)
        {
            reputation = amount;
            if (reputation > highestRep)
            {
                LogReputation(highestRep, reputation, "Reputation Versus Timing");

                int oldCityFromRep = GetCityFromReputation(highestRep);

                highestRep = reputation;

                int newCityFromRep = GetCityFromReputation(highestRep);
                if (oldCityFromRep != newCityFromRep)
                {
                    Singleton<GameContext>.Instance.GA.LogEvent(GAWrapper.EventCategory.City, "Unlocked", ArenaUtil.Arenas[newCityFromRep].name, 0);
                }

                Singleton<ViceSocial>.Instance.RecordHighestRating();
            }
            CheckReputation();
        }
        else if (gameType == MatchController.GameType.Deathmatch)
        {
            reputationDm = amount;
            if (reputationDm > highestDmRep)
            {
                LogReputation(highestDmRep, reputationDm, "Reputation Deathmatch Timing");

                highestDmRep = reputationDm;
            }
        }
        else if (gameType == MatchController.GameType.Coop)
        {
            reputationCoop = amount;
            if (reputationCoop > highestCoopRep)
            {
                LogReputation(highestCoopRep, reputationCoop, "Reputation Coop Timing");

                highestCoopRep = reputationCoop;
            }
        }
    }

    /// <summary>
    /// Unknown or None game types give 0.
    /// </summary>
    public int GetReputation(MatchController.GameType gameType = MatchController.GameType.Versus)
    {
        switch (gameType)
        {
            case MatchController.GameType.Versus:
                return reputation;
            case MatchController.GameType.Deathmatch:
                return reputationDm;
            case MatchController.GameType.Coop:
                return reputationCoop;
            default:
                return 0;
        }
    }

	/// <summary>
	/// Plays the XP sound, then converts any surplus XP into levels.
	/// </summary>
	public void AddXp(int amount)
	{
		AudioManager.Instance.PlaySound(AudioManager.SoundClip.ReceiveXP);
		xp += amount;
		CheckLevelUp();
	}

	public int GetXp()
	{
		return xp;
	}

	public int GetRequiredXp()
	{
		// Reads the requirement for the current level; at the cap it returns 0.
		return defaultLevelRequirements[level];
	}

	public void ChangeName (string name)
	{
		// Only sends the name to the network's PurifyPhrase. The name field changes in OnNewName.
		Singleton<GameContext>.Instance.Network.PurifyPhrase(name);
	}

	public void OnNewName(string newName)
	{
		// Stores the name, refreshes the UI, writes the name straight into any open profile's
		// NicknameText, and saves.
		name = newName;

		if (Singleton<GameContext>.Instance.ui)
		{
			Singleton<GameContext>.Instance.ui.Refresh(UI.RefreshTypes.Default);

			PlayerProfile profile = GameObject.FindObjectOfType<PlayerProfile>();
			if (profile != null)
			{
				Transform nicknameTransform = profile.transform.FindDeepChild("NicknameText");
				if (nicknameTransform != null)
				{
					nicknameTransform.GetComponent<UnityEngine.UI.Text>().text = newName;
				}
			}
		}

		SaveState();
	}

	/// <summary>
	/// Returns numVictoryCash only if the last collection happened after the start of the current
	/// day, measured as GameContext.Time modulo 86400. Example: 3600 seconds into the day, a
	/// collection 1000 seconds ago counts, but one 5000 seconds ago gives 0.
	/// </summary>
	public int GetNumVictoryCash()
    {
        int currentTime = Singleton<GameContext>.Instance.Time % 86400;
		if (lastVictoryCashCollection > 0)
        {
            int diff = Singleton<GameContext>.Instance.Time - lastVictoryCashCollection;
            if(currentTime > diff)
            {
                return numVictoryCash;
            }
        }
        return 0;
    }

    /// <summary>
    /// Only Regular safes qualify, and only while the count is below the config value
    /// reduced_time_safes. Without that key the cap is 0 and no safe qualifies.
    /// </summary>
    public bool CanReduceSafeTime(Safe.Type safeType)
    {
        int maxReducedTimeSafes = 0;
        if (Singleton<GameContext>.Instance.Config.ContainsCustomKey("reduced_time_safes"))
        {
            maxReducedTimeSafes = Singleton<GameContext>.Instance.Config.GetCustomInt("reduced_time_safes");
        }
        return safeType == Safe.Type.Regular && numReducedTimeSafes < maxReducedTimeSafes;
    }

    public void RecordReducedTimeSafe()
    {
        numReducedTimeSafes++;
    }

    /// <summary>
    /// Walks down from the last arena to the first whose entry reputation is at most rep. It
    /// expects Arenas to be sorted by reputation, with the first arena at or below any rep passed
    /// in.
    /// </summary>
    public int GetCityFromReputation(int rep)
    {
        int city = ArenaUtil.Arenas.Count - 1;
        while (ArenaUtil.Arenas[city].reputation > rep)
        {
            city--;
        }

        return city;
    }

    /// <summary>
    /// Once unlocked the flag stays set. Before that, it unlocks when GameContext's Player reaches
    /// the config level (default 2), but only after Config is initialized, and the unlock is logged
    /// once.
    /// </summary>
    public bool CheckIsDeathmatchUnlocked()
    {
        if (deathmatchUnlocked == true)
        {
            return deathmatchUnlocked;
        }

        if (Singleton<GameContext>.Instance.Config.isInitialized)
        {
            int lvlUnlocked = Singleton<GameContext>.Instance.Config.GetCustomInt("deathmatch_unlock_level", 2);
            if (Singleton<GameContext>.Instance.Player.level >= lvlUnlocked)
            {
                deathmatchUnlocked = true;
                Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.Deathmatch, "Unlocked deathmatch mode", null, 0);
            }
        }

        return deathmatchUnlocked;
    }

    /// <summary>
    /// Same latch as the Deathmatch check, with coop_unlock_level defaulting to 3.
    /// </summary>
    public bool CheckIsCoopUnlocked()
    {
        if (coopUnlocked == true)
        {
            return coopUnlocked;
        }

        if (Singleton<GameContext>.Instance.Config.isInitialized)
        {
            int lvlUnlocked = Singleton<GameContext>.Instance.Config.GetCustomInt("coop_unlock_level", 3);
            if (Singleton<GameContext>.Instance.Player.level >= lvlUnlocked)
            {
                coopUnlocked = true;
                Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.Coop, "Unlocked coop mode", null, 0);
            }
        }

        return coopUnlocked;
    }

    /// <summary>
    /// Moves currentCity one step at a time until it is stable, with a margin so the player does
    /// not bounce between cities. Example: if the current city starts at 400 and
    /// _REPUTATION_TRESHOLD is 50, reputation 360 keeps the city and 349 drops it. The player moves
    /// up once reputation reaches the next city's entry value. It does nothing until the FTUE is
    /// finished.
    /// </summary>
    private void CheckReputation(bool animateCity = true)
	{
		if (!Singleton<FtueFlow>.Instance.IsFtueFinished())
		{
			return;
		}

		// Player reputation cannot be negative!
		reputation = Mathf.Max(0, reputation);

		bool check = false;
		do
		{
			check = false;
			if(reputation < ArenaUtil.Arenas[currentCity].reputation - _REPUTATION_TRESHOLD)
			{
				currentCity--;
				check = true;
				cityChanged = true;
			}
			else if(ArenaUtil.Arenas.Count > currentCity + 1 && reputation >= ArenaUtil.Arenas[currentCity + 1].reputation)
			{
				currentCity ++;
				check = true;
				cityChanged = true;
			}
		}
		while(check);

		currentCity = Mathf.Max(0, currentCity);

		// A change made with animateCity false, such as during loading, leaves nothing for
		// CheckForCityChange to show.
		cityChanged = cityChanged ? animateCity : false;
	}

	/// <summary>
	/// Uses up XP level by level while it covers the current requirement. Example: level 1 with 350
	/// XP costs 100 (level 2, 250 left), then 200 (level 3, 50 left), and stops because the next
	/// cost is 400. A requirement of 0 marks the cap and ends the loop.
	/// </summary>
	private void CheckLevelUp()
	{
		int reqXp = GetRequiredXp();
		while (reqXp != 0 && xp >= reqXp)
		{
			xp -= reqXp;
			level++;
			TryToShowLevelUp();
			Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.Level, "Reached", level.ToString(), 1);
			reqXp = GetRequiredXp();
		}

		if (Singleton<GameContext>.Instance.ui != null)
		{
			// Runs even without a level-up, so match buttons reflect any level reached.
			Singleton<GameContext>.Instance.ui.UnlockMatchButtons();
		}
	}

	private void TryToShowLevelUp()
	{
		// The level-up popup appears only when a Popups object exists in the scene.
		GameObject popups = GameObject.Find("Popups");
		if (popups)
		{
			Component lvlUpPopupObj = PopupController.main.Show(PopupType.LevelUpWindow);
			LevelUpPopup lvlUpPopup = lvlUpPopupObj.GetComponent<LevelUpPopup>();
			lvlUpPopup.UpdateInfo(level);
		}
	}

	public int GetCurrentCity()
	{
		return currentCity;
	}

	/// <summary>
	/// The flag is cleared only when the window can be shown, so a change is kept until a
	/// WindowController is present.
	/// </summary>
	public void CheckForCityChange()
	{
		if(cityChanged)
		{
			if(WindowController.main)
			{
				Component infoList = WindowController.main.Show(WindowType.LevelInfoWindow);
				infoList.GetComponent<ArenaListController>().ScrollToCity(currentCity);
				cityChanged = false;
				Singleton<GameContext>.Instance.ui.Refresh(UI.RefreshTypes.Shop);
			}
		}
	}

	public Safe ReceiveRewardsFromMatch(JSONObject data)
	{
		// The match payload is a compressed string under data; it is decompressed and parsed
		// before use.
		JSONObject matchData = JSONObject.Create(NetworkUtils.Decompress(data["data"].str));

		Safe receivedSafe = null;

		// The player's seat is their index in the players list, which indexes the per-seat skulls
		// and decides the winner.
		int playerId = GetPlayerIdFromMatch(matchData);
		MatchController.GameResult matchResult = (MatchController.GameResult)(int)matchData["result"].n;
		bool winner = HasWonMatch(matchResult, playerId);

		AddSkulls((int)matchData["skulls"].list[playerId].n);
		MatchController.GameType matchType = (MatchController.GameType)(int)data["type"].n;
		// Coop results name a two-seat team, so the winner is computed again with the team rule.
		if (matchType == MatchController.GameType.Coop)
		{
			winner = HasWonCoopMatch(matchResult, playerId);
		}

		foreach(JSONObject playerResult in matchData["playersResult"].list)
		{
			// Reputation is taken from the playersResult entry whose userid matches this user and
			// stored for the match's game type.
			if(playerResult["userid"].str == Singleton<GameContext>.Instance.Network.GetCredentials().userid)
			{
				SetReputation((int)playerResult["rating"].n, matchType);
			}
		}

		if(winner)
		{
			Singleton<ViceSocial>.Instance.RecordWin();
			// A win grants a random safe, which is returned to the caller. A loss only resets
			// WinStreak progress with 0.
			receivedSafe = safeController.ReceiveRandomSafe(-1);
			Singleton<ViceAchievements>.Instance.RecordProgress(ViceAchievements.Type.MatchWin, new CountProgressValue(1));
			Singleton<ViceAchievements>.Instance.RecordProgress(ViceAchievements.Type.WinStreak, new CountProgressValue(1));
		}
		else
		{
			Singleton<ViceAchievements>.Instance.RecordProgress(ViceAchievements.Type.WinStreak, new CountProgressValue(0));
		}

		// Reset match result
		activeMatchId = string.Empty;
		activeGameType = MatchController.GameType.None;

		return receivedSafe;
	}

	public int GetPlayerIdFromMatch(JSONObject data)
	{
		return data["players"].list.FindIndex(a => a.str == Singleton<GameContext>.Instance.Network.GetCredentials().userid);
	}

	/// <summary>
	/// The result names a single winning seat, and it must match playerId.
	/// </summary>
	public bool HasWonMatch(MatchController.GameResult result, int playerId)
	{
		if(result == MatchController.GameResult.Player0Won && playerId == 0 ||
			result == MatchController.GameResult.Player1Won && playerId == 1  ||
			result == MatchController.GameResult.Player2Won && playerId == 2  ||
			result == MatchController.GameResult.Player3Won && playerId == 3)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Coop results combine two flags: seats 0 and 3 form one team, and seats 1 and 2 form the
	/// other.
	/// </summary>
	public bool HasWonCoopMatch(MatchController.GameResult result, int playerId)
	{
		if (result == (MatchController.GameResult.Player0Won | MatchController.GameResult.Player3Won))
		{
			switch (playerId)
			{
			case 0:
			case 3:
				return true;
			}
		}
		
		if (result == (MatchController.GameResult.Player1Won | MatchController.GameResult.Player2Won))
		{
			switch (playerId)
			{
			case 1:
			case 2:
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Elo-style change with K = 60. coefA is A's expected score and coefB its actual score: 1 for
	/// result 1, 0.5 for result 2, otherwise 0. Example: with equal ratings coefA is 0.5, so a win
	/// gives +30, a draw 0 and a loss −30. The cast truncates toward zero.
	/// </summary>
	public static int CalculateRating(int ratingA, int ratingB, int result)
	{
		float coefA = 0;
		float coefB = 0;
		int k = 0;

		// Calculation
		coefA = 1 / (1 + Mathf.Pow(10, ((ratingB - ratingA) / 400f)));
		k = 60;
		coefB = (result == 1 ? 1f : (result == 2 ? 0.5f : 0));

		return (int)(k * (coefB - coefA));
	}

	public void AddFakeMatch(bool winner)
	{
		fakeMatches++;
		if(winner)
			fakeMatchWins++;

		// Drops the oldest result only when the list already holds more than 20, so the window
		// holds up to 21 entries.
		if(rollingFakeMatchResults.Count > 20)
			rollingFakeMatchResults.RemoveAt(0);

		rollingFakeMatchResults.Add(winner);
	}

	public float GetFakeMatchWinRatio()
	{
		// With no history the ratio is a neutral 0.5.
		if(rollingFakeMatchResults.Count == 0)
			return 0.5f;
		
		return (float)rollingFakeMatchResults.Count(w => w) / rollingFakeMatchResults.Count;
	}

	public bool IsAchievementRewarded(string achievementId)
	{
		return rewardedAchievements.Contains(achievementId);
	}

	/// <summary>
	/// Each achievement id pays chips and XP at most once. The id is stored so later calls do
	/// nothing.
	/// </summary>
	public void GiveAchievementReward(string achievementId, int chips, int experience)
	{
		if(!IsAchievementRewarded(achievementId))
		{
			AddChips(chips);
			AddXp(experience);
			rewardedAchievements.Add(achievementId);
            
            string achievementName = Singleton<ViceAchievements>.Instance.GetAchievementName(achievementId);
            Singleton<GameContext>.Instance.GA.LogEventTiming(GAWrapper.EventCategory.Achievements, "Completed", achievementName, 1);
		}
	}

	/// <summary>
	/// Calculates the number of friend invites
	/// that are not in the list.
	/// </summary>
	public int GetNumNewFriendInvites(IEnumerable<string> friends)
	{
		// A friend repeated in the input is counted each time, while AppendNewFriendInvites adds
		// it only once.
		int n = 0;
		if(friends != null)
		{
			foreach(string friend in friends)
			{
				if(!friendInvites.Contains(friend))
				{
					n++;
				}
			}
		}
		return n;
	}

	/// <summary>
	/// Adds the new friend invites to list.
	/// Should be called after GetNumNewFriendInvites.
	/// </summary>
	public void AppendNewFriendInvites(IEnumerable<string> friends)
	{
		if(friends != null)
		{
			foreach(string friend in friends)
			{
				if(!friendInvites.Contains(friend))
				{
					friendInvites.Add(friend);
				}
			}
		}
	}

	public bool IsPendingFriendInvite(string friendId)
	{
		// Pending means invited but not yet rewarded.
		return friendInvites.Contains(friendId) && !rewardedFriendInvites.Contains(friendId);
	}

	public void SetFriendInviteRewarded(string friendId)
	{
		// No duplicate check; the same id can be added more than once.
		rewardedFriendInvites.Add(friendId);
	}

	public void PushToDeck(Card card, int pos)
    {
        // pos is a slot index from 0 to 7 in the active deck.
        decks[activeDeck,pos] = card.id;
    }

    public void AddCardUsage(Dictionary<string, int> cards)
    {
        foreach(var card in cards)
        {
            // Adds each usage count to the running total per card.
            cardsUsed.Increment(card.Key, card.Value);
        }
    }

    public MatchController.AIDifficultyABTest GetAIDifficultyABTest() 
    {
        return aiDifficultyABTest;
    }
    
    /// <summary>
    /// Returns the most-used card id, taking the first one found when counts tie. With no positive
    /// count it returns the localized default text.
    /// </summary>
    public string GetFavoriteCardName()
    {
        string toReturn = "None".T("FAVORITE_DEFAULT");
        int max = 0;
        string maxCard = string.Empty;

        foreach (var card in cardsUsed)
        {
            if (card.Value > max)
            {
                max = card.Value;
                maxCard = card.Key;
            }
        }

        if (max > 0)
        {
            toReturn = maxCard;
        }
        return toReturn;
    }

	private JSONObject Serialize()
	{
		JSONObject data = new JSONObject();

		// Always marks the saved state as an old user, which excludes that player from the A/B
		// draw on later loads.
		data.AddField("oldUser", true);

		data.AddField("name", name);

		if (Singleton<GameContext>.Instance.FB.isLoggedIn)
		{
			data.AddField("avatar_url", Singleton<GameContext>.Instance.FB.avatarUrl);
		}
		else
		{
			data.AddField("avatar_url", string.Empty);
		}

		data.AddField("cash", cash);
		data.AddField("chips", chips);
		data.AddField("greenChips", greenChips);
		data.AddField("skulls", skulls);
		data.AddField("level", level);
		data.AddField("xp", xp);
		data.AddField("reputation", reputation);
		data.AddField("reputationDm", reputationDm);
        data.AddField("reputationCoop", reputationCoop);
        data.AddField("deathmatchUnlocked", deathmatchUnlocked);
        data.AddField("coopUnlocked", coopUnlocked);
		data.AddField("currentCity", currentCity);
		data.AddField("highestRep", highestRep);
		data.AddField("highestDmRep", highestDmRep);
        data.AddField("highestCoopRep", highestCoopRep);
        data.AddField("wins", wins);
		data.AddField("fakeMatches", fakeMatches);
		data.AddField("fakeMatchWins", fakeMatchWins);
        data.AddField("favCard", GetFavoriteCardName());
        // The object is attached to data first and filled afterwards.
        JSONObject usedCards = new JSONObject();
        data.AddField("usedCards", usedCards);
        foreach (var card in cardsUsed)
        {
            usedCards.AddField(card.Key, card.Value);
        }
		data.AddField("activeMatchId", activeMatchId);
		data.AddField("activeGameType", (int)activeGameType);
		data.AddField("sentCardsTimestamp", sentCardsTimestamp);

		JSONObject cardsJson = new JSONObject();
		data.AddField("cards", cardsJson);
		foreach (KeyValuePair<string, Card> card in cards)
		{
			cardsJson.AddField(card.Key, card.Value.Serialize());
		}

		// Also exports the active deck with each card's level. Every id in that deck must be
		// present in cards.
		JSONObject currentDeckJson = new JSONObject(JSONObject.Type.ARRAY);

		JSONObject decksJson = new JSONObject(JSONObject.Type.ARRAY);
		data.AddField("decks", decksJson);
		for(int d = 0; d < decks.GetLength(0); ++d)
		{
			decksJson.list.Add(new JSONObject(JSONObject.Type.ARRAY));
			for (int c = 0; c < decks.GetLength(1); ++c)
			{
				string cardId = decks[d, c];
				decksJson[d].list.Add(JSONObject.CreateStringObject(cardId));

				if (activeDeck == d)
				{
					JSONObject deckJson = new JSONObject();
					deckJson.AddField("id", cardId);
					deckJson.AddField("level", cards[cardId].level);
					currentDeckJson.Add(deckJson);
				}
			}
		}
		data.AddField("activeDeck", activeDeck);
		data.AddField("currentDeck", currentDeckJson);
		int unlockedCards = 0;
		foreach (KeyValuePair<string, Card> card in cards)
		{
			if (card.Value.unlocked)
			{
				unlockedCards++;
			}
		}
		data.AddField("unlockedCards", unlockedCards);
		data.AddField("availableCards", cards.Count);

		data.AddField("safes", safeController.Serialize());
		// Needs a skull safe to exist on the safe controller.
		data.AddField("skullSafe", safeController.skullSafe.Serialize());

		JSONObject achievementsJson = Singleton<ViceAchievements>.Instance.Serialize();
        data.AddField("achievements", achievementsJson);

		JSONObject rewardedAchievementsJson = new JSONObject(JSONObject.Type.ARRAY);
		for(int i = 0; i < rewardedAchievements.Count; ++i)
		{
			rewardedAchievementsJson.list.Add(JSONObject.CreateStringObject(rewardedAchievements[i]));
		}
		data.AddField("rewardedAchievements", rewardedAchievementsJson);

		data.AddField("lastFreeGreenChipsCollection", lastFreeGreenChipsCollection);
        // Written as a string; Deserialize reads it back with GetIntAsString.
        data.AddIntAsString("lastDoubleSlotsRewardTimestamp", lastDoubleSlotsRewardTimestamp);
		data.AddField("lastVictoryCashCollection", lastVictoryCashCollection);
		data.AddField("numVictoryCash", numVictoryCash);
        data.AddField("isCoOpUnlocked", isCoOpUnlocked);
        data.AddField("isDeathmatchUnlocked", isDeathmatchUnlocked);
        data.AddField("aiDifficultyABTest", (int)aiDifficultyABTest);

		data.AddField("loginConsecutiveDays", loginConsecutiveDays);
		data.AddField("loginLastDay", loginLastDay);
		data.AddField("hasClaimedPortraitChips", hasClaimedPortraitChips);

		data.AddField("shop", shopHelper.Serialize());

		JSONObject friendInvitesJson = new JSONObject(JSONObject.Type.ARRAY);
		for(int i = 0; i < friendInvites.Count; ++i)
		{
			friendInvitesJson.list.Add(JSONObject.CreateStringObject(friendInvites[i]));
		}
		data.AddField("friendInvites", friendInvitesJson);

		JSONObject rewardedFriendInvitesJson = new JSONObject(JSONObject.Type.ARRAY);
		for(int i = 0; i < rewardedFriendInvites.Count; ++i)
		{
			rewardedFriendInvitesJson.list.Add(JSONObject.CreateStringObject(rewardedFriendInvites[i]));
		}
		data.AddField("rewardedFriendInvites", rewardedFriendInvitesJson);

		data.AddField("introCutscene", isIntroPlayed);
		data.AddField("currentFtuePart", (int)Singleton<FtueFlow>.Instance.currentPart);
		data.AddField("isGoonCashCollected", Singleton<FtueFlow>.Instance.isGoonCashCollected);
		data.AddField("ftueSlotsSpin1", Singleton<FtueFlow>.Instance.ftueSlotsSpin1);
		data.AddField("ftueSlotsSpin2", Singleton<FtueFlow>.Instance.ftueSlotsSpin2);

		data.AddField("godfather", gf.Serialize());
		data.AddField("userCode", Singleton<GameContext>.Instance.GetUserCode());

		data.AddField("version", Application.version);
		data.AddField("genuineCheckAvailable", Application.genuineCheckAvailable);
		data.AddField("genuine", Application.genuine);

		JSONObject position = JSONObject.Create(JSONObject.Type.ARRAY);
		position.AddField("x", lastLocation.x);
		position.AddField("y", lastLocation.y);
		data.AddField("lastLocation", position);

		data.AddField("numReducedTimeSafes", numReducedTimeSafes);

		// Reading OverallGameTime here also folds the time since the last read into the total.
		data.AddField("overallGameTime", OverallGameTime);

		data.AddField("shouldRecordMatch", shouldRecordMatch);

		data.AddField("isLeaderboardsShining", isLeaderboardsShining);

		data.AddField("infoStats", infoStats.Serialize());

		return data;
	}

	/// <summary>
	/// Loads fields that are present and leaves the others at their current values. Cards must load
	/// before decks, because SwapDisabledCards looks up each deck id in cards. Several FTUE values
	/// are pushed straight into the FtueFlow singleton.
	/// </summary>
	private void Deserialize(JSONObject data)
	{
		data.GetField(ref oldUser, "oldUser");

		data.GetField(ref name, "name");
		data.GetField(ref cash, "cash");
		data.GetField(ref chips, "chips");
		data.GetField(ref greenChips, "greenChips");
		data.GetField(ref skulls, "skulls");
		data.GetField(ref level, "level");
		data.GetField(ref xp, "xp");
		data.GetField(ref reputation, "reputation");
		data.GetField(ref reputationDm, "reputationDm");
        data.GetField(ref reputationCoop, "reputationCoop");
        data.GetField(ref deathmatchUnlocked, "deathmatchUnlocked");
        data.GetField(ref coopUnlocked, "coopUnlocked");
		data.GetField(ref highestRep, "highestRep");
		data.GetField(ref highestDmRep, "highestDmRep");
        data.GetField(ref highestCoopRep, "highestCoopRep");
        data.GetField(ref activeMatchId, "activeMatchId");
		data.GetField(ref currentCity, "currentCity");

		if (data.HasField("activeGameType"))
		{
			activeGameType = (MatchController.GameType)(int)data["activeGameType"].n;
		}

		data.GetField(ref wins, "wins");
		data.GetField(ref fakeMatches, "fakeMatches");
		data.GetField(ref fakeMatchWins, "fakeMatchWins");
		data.GetField(ref sentCardsTimestamp, "sentCardsTimestamp");
		
		DeserializeCards(data);

		JSONObject jsonDecks = data["decks"];
		for (int d = 0; d < decks.GetLength(0); ++d)
		{
			// Deck slots missing from the save take the matching defaultDeck entry.
			JSONObject jsonDeck = jsonDecks && jsonDecks.IsArray ? jsonDecks.list[d] : null;
			for (int c = 0; c < decks.GetLength(1); ++c)
			{
				string cardId = jsonDeck && jsonDeck.IsArray ? jsonDeck.list[c].str : defaultDeck[c];
				decks[d, c] = cardId;
			}
		}
		
		data.GetField(ref activeDeck, "activeDeck");
		// Runs after decks and cards are both loaded and replaces any disabled card in a deck.
		SwapDisabledCards();

		JSONObject jsonSafeController = data["safes"];
		if (jsonSafeController)
		{
			safeController.Deserialize(jsonSafeController);
		}
        safeController.DeserializeSkullSafe(data["skullSafe"]);

		JSONObject jsonAchievements = data.GetField("achievements");
		if (jsonAchievements != null)
		{
			Singleton<ViceAchievements>.Instance.Deserialize(jsonAchievements);
		}

		// Lists are cleared before loading, so loading again replaces them instead of adding to
		// them.
		rewardedAchievements.Clear();
		JSONObject jsonRewardedAchievements = data["rewardedAchievements"];
		if (jsonRewardedAchievements != null && jsonRewardedAchievements.IsArray)
		{
			for(int i = 0; i < jsonRewardedAchievements.list.Count; ++i)
			{
				rewardedAchievements.Add(jsonRewardedAchievements.list[i].str);
			}
		}

		data.GetField(ref lastFreeGreenChipsCollection, "lastFreeGreenChipsCollection");
        data.GetIntAsString(ref lastDoubleSlotsRewardTimestamp, "lastDoubleSlotsRewardTimestamp");
		data.GetField(ref lastVictoryCashCollection, "lastVictoryCashCollection");
		data.GetField(ref numVictoryCash, "numVictoryCash");
        // The callback resets the flag to false when the field cannot be read.
        data.GetField(ref isCoOpUnlocked, "isCoOpUnlocked", (string obj) => {
            isCoOpUnlocked = false;
        });
        data.GetField(ref isDeathmatchUnlocked, "isDeathmatchUnlocked", (string obj) => {
            isDeathmatchUnlocked = false;
        });
        if (data.HasField("aiDifficultyABTest"))
        {
            aiDifficultyABTest = (MatchController.AIDifficultyABTest)(int)data["aiDifficultyABTest"].n;
        }

        data.GetField(ref numReducedTimeSafes, "numReducedTimeSafes", (o) => { numReducedTimeSafes = 0; });

		data.GetField(ref loginConsecutiveDays, "loginConsecutiveDays");
		data.GetField(ref loginLastDay, "loginLastDay");
		data.GetField(ref hasClaimedPortraitChips, "hasClaimedPortraitChips");

		friendInvites.Clear();
		JSONObject jsonFriendInvites = data["friendInvites"];
		if (jsonFriendInvites != null && jsonFriendInvites.IsArray)
		{
			for(int i = 0; i < jsonFriendInvites.list.Count; ++i)
			{
				friendInvites.Add(jsonFriendInvites.list[i].str);
			}
		}

		rewardedFriendInvites.Clear();
		JSONObject jsonRewardedFriendInvites = data["rewardedFriendInvites"];
		if (jsonRewardedFriendInvites != null && jsonRewardedFriendInvites.IsArray)
		{
			for(int i = 0; i < jsonRewardedFriendInvites.list.Count; ++i)
			{
				rewardedFriendInvites.Add(jsonRewardedFriendInvites.list[i].str);
			}
		}

		data.GetField(ref isIntroPlayed, "introCutscene");
		int ftuePart = 0;
		data.GetField(ref ftuePart, "currentFtuePart");
		Singleton<FtueFlow>.Instance.currentPart = (FtueFlow.FtuePart)ftuePart;
		bool isGoonCashCollected = false;
		data.GetField(ref isGoonCashCollected, "isGoonCashCollected");
		Singleton<FtueFlow>.Instance.isGoonCashCollected = isGoonCashCollected;
		bool ftueSlotsSpin1 = false;
		data.GetField(ref ftueSlotsSpin1, "ftueSlotsSpin1");
		Singleton<FtueFlow>.Instance.ftueSlotsSpin1 = ftueSlotsSpin1;
		bool ftueSlotsSpin2 = false;
		data.GetField(ref ftueSlotsSpin2, "ftueSlotsSpin2");
		Singleton<FtueFlow>.Instance.ftueSlotsSpin2 = ftueSlotsSpin2;

		shopHelper.Deserialize(data["shop"]);

		gf.Deserialize(data["godfather"]);

		if(data.HasField("lastLocation"))
		{
			lastLocation.x = data["lastLocation"]["x"].n;
			lastLocation.y = data["lastLocation"]["y"].n;
		}

		int overallGameTime = 0;
		data.GetField(ref overallGameTime, "overallGameTime");
		// Assigned through the property setter so play-time accounting restarts at the current
		// realtime.
		OverallGameTime = overallGameTime;

        data.GetField(ref shouldRecordMatch, "shouldRecordMatch");

		data.GetField(ref isLeaderboardsShining, "isLeaderboardsShining");

		infoStats.Deserialize(data["infoStats"]);
	}

	void InitDefaultDeck()
	{
		defaultDeck = new string[] 
		{ 
			"Bulldozer", 
			"HoundsPack", 
			"VinnyTheBat", 
			"ConnyAndHyde", 
			"TheBlade", 
			"AirStrike", 
			"JohnyTheFlame", 
			"TonyTheShotgun" 
		};
	}

	void InitDefaultLevels()
	{
		defaultLevelRequirements = new int[] 
		{ 
			50,
			100,
			200,
			400,
			1000,
			2000,
			5000,
			10000,
			30000,
			40000,
			80000,
			0
		};
	}

	void UnlockInitialCards()
	{
		foreach (KeyValuePair<string, Card> kvp in cards)
		{
			// Cards whose city is at or below _UNLOCK_LEVEL and are still locked get one copy to
			// unlock them. The count then goes back to 0 and the card is not shown as new.
			if(kvp.Value.data.city <= _UNLOCK_LEVEL && kvp.Value.unlocked == false)
			{
				kvp.Value.AddCards(1);
				kvp.Value.count = 0;
				kvp.Value.isNew = false;
			}
		}
	}

	/// <summary>
	/// Each disabled card in every deck is replaced by the first enabled, unlocked card not already
	/// in that deck.
	/// </summary>
	void SwapDisabledCards()
	{
		// for all decks
		for(int d = 0; d < decks.GetLength(0); ++d)
		{
			for(int c = 0; c < decks.GetLength(1); ++c)
			{
				if(!cards[decks[d, c]].enabled)
				{
					decks[d, c] = FindCardToSwap(d, decks[d, c]);
				}
			}
		}
	}

	string FindCardToSwap(int deck, string card)
	{
		foreach (KeyValuePair<string, Card> kvp in cards)
		{
			if(kvp.Value.enabled && kvp.Value.unlocked && !IsCardInDeck(deck, kvp.Key))
			{
				return kvp.Key;
			}
		}

		// If no card qualifies, the disabled card stays.
		return card;
	}

	bool IsCardInDeck(int deck, string card)
	{
		for(int c = 0; c < decks.GetLength(1); ++c)
		{
			if(card == decks[deck, c])
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Builds cards from the config's card list, which gives id, enabled flag and city, and uses
	/// the saved card JSON when present. Without a config list it uses a built-in list of names,
	/// all enabled. cards.Add throws on a duplicate id, so this expects an empty dictionary.
	/// </summary>
	void DeserializeCards(JSONObject data)
	{
		JSONObject usedCardsJson = data["usedCards"];
		JSONObject cardsJson = data["cards"];
		JSONObject cardsSource = Singleton<GameContext>.Instance.Config.GetCardsConfig();
		if (cardsSource != null && cardsSource.IsArray)
		{
			foreach (JSONObject j in cardsSource.list)
			{
				string id = j.GetField("id").str;
				// Config values are strings, so enabled is true only for the exact text "true",
				// and city must parse as an int.
				bool enabled = j.GetField("enabled").str.Equals("true");
				int city = int.Parse(j.GetField("city").str);
				JSONObject c = cardsJson && cardsJson[id] ? cardsJson[id] : new JSONObject();
				Card card = new Card(id, c, enabled);
				cards.Add(id, card);
				card.data.city = city;
				card.data.title = card.data.title.T(card.data.titleKey);
				card.data.description = card.data.description.T(card.data.descriptionKey);
                if (usedCardsJson != null && usedCardsJson.HasField(id))
                {
                    cardsUsed[id] = (int)usedCardsJson[id].n;
                }
            }
		}
		else
		{
			List<string> cardNames = new List<string>()
			{
				"Armocopter",
				"SmallHeli",
				"LiuTheMamaSan",
				"SamTwoWheels",
				"Drones",
				"TheBlade",
				"TommyTheCommando",
				"Bulldozer",
				"HitSquad",
				"OLearyBoys",
				"HoundsPack",
				"VinnyTheBat",
				"Hounds",
				"FrankyTheKnuckle",
				"ConnyAndHyde",
				"JohnyTheFlame",
				"TonyTheShotgun",
				"Thieves",
				"DeJuanTheDaddy",
				"JoeTheScope",
				"SWATVan",

				"StripClub",
				"ATM",
				"DrugStore",

				// Spells
				"Immunity",
				"DoubleTime",
				"Sacrifice",
				"Nuke",
				"AirStrike",
				"DirtyBomb",
				"Freeze",
				"Electrocution",
			};

			foreach (string name in cardNames)
			{
				JSONObject c = cardsJson && cardsJson[name] ? cardsJson[name] : new JSONObject();
				Card card = new Card(name, c, true);
				cards.Add(name, card);
                if (usedCardsJson != null && usedCardsJson.HasField(name))
                {
                    cardsUsed[name] = (int)usedCardsJson[name].n;
                }
            }
		}

		// Runs after all cards exist, so initial unlocks apply to both sources.
		UnlockInitialCards();
	}

	void ReadConfigs()
	{
		UpgradeUtils.ParseUpgradeTable();
		ArenaUtil.ParseArenaTable();
		SafeUtils.ParseDropTable();
		SafeUtils.FillPrices();

		if (Singleton<GameContext>.Instance.Config.ContainsCustomKey("seconds_per_chip"))
		{
			// Overrides the safe controller's rate only when the config has the key.
			safeController.secondsToChipsRate = Singleton<GameContext>.Instance.Config.GetCustomInt("seconds_per_chip");
		}

		gf.ReadConfig();
	}
}
