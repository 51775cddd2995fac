/*
 * Loads game scenes and runs matchmaking. StartGame picks a scene from the game type.
 * SearchForMatch asks the server for a match and starts a timer that Update turns into a
 * fake-match request once it passes the configured timeout. OnFoundMatch, CancelSearchingForMatch
 * and SearchForFakeMatch each clear searchingForMatch, which stops the timer, and the last game
 * type requested is kept for the fake-match request.
 */
using UnityEngine;

    public class GameLoader : MonoBehaviour 
    {		
		public GameObject loadingGameScreen;
		public GameObject loadingMatchScreen;
		private MatchController.GameType gameType;

		// Cleanup timer 
		private float searchingMatchTimer;
		private bool searchingForMatch;
		/// <summary>
		/// The default of 12 seconds applies only until SearchForMatch replaces it with the
		/// "search_match_timeout" config value.
		/// </summary>
		private float searchingForMatchTimeout = 12; // Backup in case spot was never filled and server didnt get around to cancelling the match request

        void Awake()
        {
            loadingGameScreen = transform.FindDeepChild("LoadingPanel").gameObject;
			loadingMatchScreen = transform.FindDeepChild("LoadingMatch").gameObject;
        }

        void Start()
        {
            loadingGameScreen.SetActive(true);
        }
        
        void Update()
        {
			if (searchingForMatch)
			{
				searchingMatchTimer += Time.deltaTime;
				// SearchForFakeMatch clears searchingForMatch, so this fires once per search.
				// Example: at a 12-second timeout and 60 frames per second, it fires after about
				// 720 frames.
				if (searchingMatchTimer >= searchingForMatchTimeout)
				{
                    SearchForFakeMatch();
				}
			}
        }
		
		public void StartGame (MatchController.MatchType matchType, MatchController.GameType type = MatchController.GameType.Versus)
		{
			// matchType is stored on the context before the scene loads.
			Singleton<GameContext>.Instance.matchType = matchType;
			switch (type)
			{
				case MatchController.GameType.Versus:
					GoonSquadSceneManager.active.LoadScene ("game", false);
					if (matchType == MatchController.MatchType.Ftue)
					{
						Singleton<FtueFlow>.Instance.StartBattle();
					}
					break;
				case MatchController.GameType.Deathmatch:
					GoonSquadSceneManager.active.LoadScene ("deathmatch", false);
					break;
				case MatchController.GameType.Coop:
					GoonSquadSceneManager.active.LoadScene("coop", false);
					break;
	            default:
		            Debug.LogError ("GameType not implemented");
		            break;
			}
		}

		// Perform real matchmaking when player clicks the play button
        public void SearchForMatch(MatchController.GameType type = MatchController.GameType.Versus)
		{
            // Returns with no request and no popup while state pushes are active.
            if (Singleton<GameContext>.Instance.Network.ActiveStatePushes > 0)
            {
                return; // We are in the middle of an active state push
            }

            gameType = type;
			Singleton<GameContext>.Instance.Network.GetMatch(type);

            Singleton<GameContext>.Instance.ui.searchingForMatchPopup.SetActive(true);
            Singleton<GameContext>.Instance.ui.OnWindowOpened();

			searchingMatchTimer = 0;
			// The timer restarts from 0 on each search.
			searchingForMatchTimeout = Singleton<GameContext>.Instance.Config.GetCustomFloat ("search_match_timeout");
			searchingForMatch = true;
		}

        // Finished searching for match, either got one or cancelled.
		public void OnFoundMatch (Network.MatchStatus status)
		{
			// Can be null when using WatchFights button
            if (Singleton<GameContext>.Instance.ui != null)
            {
                Singleton<GameContext>.Instance.ui.searchingForMatchPopup.SetActive(false);
                Singleton<GameContext>.Instance.ui.OnBackToMenu();
            }

			// The match loading screen is shown for both Started and Waiting: both start the game.
			if (status == Network.MatchStatus.Started || status == Network.MatchStatus.Waiting)
			{
				loadingMatchScreen.SetActive (true);
				loadingGameScreen.SetActive (false);
			}
			searchingForMatch = false;
		}

		public void CancelSearchingForMatch()
		{
			// Tells the server to drop the match request, and clears the flag so Update's fallback
			// cannot fire afterwards.
			Singleton<GameContext>.Instance.Network.socket.Emit ("leftMatch");
			searchingForMatch = false;

            Singleton<GameContext>.Instance.ui.searchingForMatchPopup.GetComponent<SearchingOpponents>().PlayExitAnimation();
			
			// Back to the menu
            Singleton<GameContext>.Instance.ui.OnBackToMenu();
		}

        // Start match without a real opponent
        public void SearchForFakeMatch(MatchController.GameType overrideGameType = MatchController.GameType.None)
        {
            // Leaves the real matchmaking queue first, so the client is not waiting on both
            // requests at once.
            if (searchingForMatch)
            {
                Singleton<GameContext>.Instance.Network.socket.Emit("leftMatch");
                searchingForMatch = false;
            }

            // None keeps the game type stored by the last search.
            if (overrideGameType != MatchController.GameType.None)
            {
                this.gameType = overrideGameType;
            }

            Debug.Log("calling getFakeMatch" + gameType);
            var message = new JSONObject();
            message.AddField("type", (int)gameType);
            Singleton<GameContext>.Instance.Network.socket.Emit("getFakeMatch", message);
        }

        public void InstantSearchForFakeMatch()
        {
            // Always Versus, replacing any type left by an earlier search.
            this.gameType = MatchController.GameType.Versus;

            this.SearchForFakeMatch();
        }

        public void OnCancelMatch()
        {
            loadingMatchScreen.SetActive(false);
        }
    }
