/*
 * Debug-build keyboard panel: pressing '=' arms or disarms the keys, and while armed each frame
 * may auto-play cards, switch language, change simulation speed, rebuild the first deck, grant
 * safes, load or play external sounds, inject fake match events or wipe stored credentials. The
 * auto-play and rating steps run every armed frame, while the rest fire once per key press. The
 * static dynamicAudioClips map is shared state: the D key fills it through
 * LoadExternalSfxCoroutine, and the F key reads its "test" entry, so F does nothing until a load
 * has put that entry in place.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Facebook.Unity;
using DG.Tweening;

public class DebugKeys : MonoBehaviour
{
    /// <summary>
    /// Keyed by sound file name up to its first dot; static, so clips loaded here outlive this
    /// component.
    /// </summary>
    public static Dictionary<string, AudioClip> dynamicAudioClips = new Dictionary<string, AudioClip>();

    public int testRep;

    public int result;
    /// <summary>
    /// myRating, opponentRating and result are inputs set in the Inspector; newRating is recomputed
    /// from them on every armed frame.
    /// </summary>
    public int myRating = 200;          // Your rating
    public int opponentRating = 300;
    public int newRating;               // The resulting value of your rating, given your result in the match.

    public bool keysEnabled;
    public bool autoUseCards;
    public bool useCardsAllPlayers;
    public int speedState;
    /// <summary>
    /// countryCodes and countryNames are parallel arrays: the same index gives a language code and
    /// its display name.
    /// </summary>
    private string[] countryCodes;
    private string[] countryNames;
    /// <summary>
    /// Position in the BackQuote language cycle; reduced modulo the array length before use.
    /// </summary>
    private int countryCodeIndex;
    public AudioClip testClip;
    public AudioClip dynamicSfxLoadedClip;

    void Awake()
    {
        countryCodes = new string[] { "en", "de", "fr", "it", "es", "nl" };
        countryNames = new string[] { "English", "German", "French", "Italian", "Hispanic", "Dutch" };
    }

    void Update()
    {
        // Release builds return here, so no key below is ever read.
        if (!Debug.isDebugBuild)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Equals))
        {
            keysEnabled = !keysEnabled;
        }

        // The '=' toggle is read before this check so the keys can be re-armed while disarmed.
        if (!keysEnabled)
        {
            return;
        }

        // Range(0, 5) on ints returns 0 to 4, so on about one frame in five a card play is
        // attempted.
        if (autoUseCards && UnityEngine.Random.Range (0, 5) == 0) {
            MatchController mc = Singleton<GameContext> .Instance.mc;
            // Only plays while the match has no result yet.
            if (mc && mc.GetResult () == MatchController.GameResult.None) {
                MatchProcessor mp;
                if (useCardsAllPlayers) {
                    mp = MiscExtensions.Random (mc.players);
                } else {
                    mp = mc.players [mc.myPlayer];
                }

                if (mp.IsAlive ()) {
					HandController hc = mp.GetHandController ();
					Vector3 dragPosition;
					// Versus drops land within ±10 on x and y, every other game type within ±15.
					if (mc.gameType == MatchController.GameType.Versus) {
						dragPosition = new Vector3(Random.Range(-10.0f, 10.0f), Random.Range(-10.0f, 10.0f), 0.0f);
					} else {
						dragPosition = new Vector3(Random.Range(-15.0f, 15.0f), Random.Range(-15.0f, 15.0f), 0.0f);
					}
					// The integer Range(0, 4) picks a hand slot from 0 to 3.
					Draggable randomCard = hc.GetHand() [Random.Range(0, 4)];
					Card card = mp.GetCardFromHand(randomCard.handIndex);

					// Check to make sure we have enough energy to play card
					if (mp.energy >= card.data.summonCost) {
						randomCard.TryToSpawn(dragPosition);
					}
                }
            }
        }

        // Example of the inputs: with the defaults 200 and 300 and the set result, this shows the
        // rating change live.
        newRating = Player.CalculateRating(myRating, opponentRating, result);

        if (Input.GetKeyDown(KeyCode.Keypad0))
        {
            Localization.LoadLanguage(countryCodes[0]);
        }

        if (Input.GetKeyDown(KeyCode.Keypad1))
        {
            Localization.LoadLanguage(countryCodes[1]);
        }

        if (Input.GetKeyDown(KeyCode.Keypad2))
        {
            Localization.LoadLanguage(countryCodes[2]);
        }

        if (Input.GetKeyDown(KeyCode.Keypad3))
        {
            Localization.LoadLanguage(countryCodes[3]);
        }

        if (Input.GetKeyDown(KeyCode.Keypad4))
        {
            Localization.LoadLanguage(countryCodes[4]);
        }

        if (Input.GetKeyDown(KeyCode.Keypad5))
        {
            Localization.LoadLanguage(countryCodes[5]);
        }

        // The index is wrapped before use and incremented after, so presses walk English through
        // Dutch and back: from index 5 Dutch loads and the index becomes 6, and the next press
        // wraps 6 to 0 for English.
        if (Input.GetKeyDown(KeyCode.BackQuote))
        {
            countryCodeIndex = countryCodeIndex % countryCodes.Length;
            Localization.LoadLanguage(countryCodes[countryCodeIndex]);
            Debug.LogFormat("Language now displayed {0}", countryNames[countryCodeIndex]);
            ++countryCodeIndex;
        }

        if (Input.GetKeyDown(KeyCode.N))
        {
            autoUseCards = !autoUseCards;
        }

        if (Input.GetKeyDown(KeyCode.M))
        {
            useCardsAllPlayers = !useCardsAllPlayers;
        }

        if (Input.GetKeyDown(KeyCode.Comma) && Singleton<GameContext>.Instance.mc)
        {
            MatchController mc = Singleton<GameContext>.Instance.mc;
            SimStepManager ssm = mc.stepManager;
            // Speed cycles 0→1→2→0: starting from 0, the first press gives 5x, the second 0.1x,
            // the third back to 1x.
            this.speedState = (this.speedState + 1) % 3;
            switch (this.speedState)
            {
                case 0:
                    ssm.SetSpeed(1.0f);
                    break;

                case 1:
                    ssm.SetSpeed(5.0f);
                    break;

                case 2:
                    ssm.SetSpeed(0.1f);
                    break;
            }
        }

        // Rebuilds deck 0 from unlocked cards; filtering out ids already in taken keeps the eight
        // slots distinct.
        if (Input.GetKeyDown(KeyCode.Slash))
        {
            Player p = Singleton<GameContext>.Instance.Player;
            for (int i = 0; i < 8; ++i)
            {
                p.decks[0, i] = null;
            }

            List<string> taken = new List<string>();
            for (int i = 0; i < 8; ++i)
            {
                p.decks[0, i] = p.cards.Values.Where (c => c.unlocked && !taken.Contains (c.id)).Random().id;
                taken.Add(p.decks[0, i]);
            }
            p.SaveState();
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
            Safe s = new Safe(Safe.Type.Regular, 1, Safe.Status.Unlocked);
            s.Open(1);
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            Singleton<GameContext>.Instance.Player.safeController.ReceiveRandomSafe(-1);
        }

        // Fills dynamicAudioClips asynchronously; F only finds the "test" clip once a file named
        // test.ogg, or one starting with "test.", has loaded.
        if (Input.GetKeyDown(KeyCode.D))
        {           
            LoadExternalSfx();
        }

        if (Input.GetKeyDown(KeyCode.F))
        {
            Debug.Log("Playing external sfx");
            if (dynamicAudioClips.ContainsKey("test")) {
                AudioSource.PlayClipAtPoint(dynamicAudioClips["test"], Camera.main.transform.position);
            }
          
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            GameObject.Find("Canvas").transform.FindDeepChild("EmotePanel").GetComponent<EmoteController>().TogglePanelVisible();
        }

        if (Input.GetKeyDown(KeyCode.W))
        {
            var message = new JSONObject();
            message.AddField("type", 2);
            Singleton<GameContext>.Instance.Network.socket.Emit("getMatch", message);
        }

		// Unlike Slash, draws from every owned card id, unlocked or not, and removes each pick so
		// no id repeats.
		if (Input.GetKeyDown(KeyCode.E))
		{
			Player p = Singleton<GameContext>.Instance.Player;
			
			for (int i = 0; i < 8; ++i)
			{
				p.decks[0, i] = string.Empty;
			}
			
			HashSet<string> taken = new HashSet<string>(p.cards.Keys);
			for (int i = 0; i < 8; ++ i)
			{
				string rand = taken.Random();
				p.decks[0, i] = rand;
				taken.Remove(rand);
			}
			p.SaveState();
		}

        if (Input.GetKeyDown(KeyCode.R))
        {
            string json = "{\"oldUser\":true,\"name\":\"You\",\"cash\":100,\"chips\":100,\"greenChips\":1000,\"skulls\":0";
			string existing = NetworkUtils.Compress(json);
        }

        if (Input.GetKeyDown(KeyCode.V))
        {
            Singleton<GameContext>.Instance.Network.QuerySquadLeaderboard("total", 1, 100);
        }

        if (Input.GetKeyDown(KeyCode.B))
        {
            Singleton<GameContext>.Instance.Player.reputation = testRep;
            Debug.Log(Singleton<GameContext>.Instance.mc.GetAISkill(MatchController.GameType.Versus));
        }

        // Start a fake match that will wait for a real player to connect.
        if (Input.GetKeyDown(KeyCode.H))
        {
            // The id is kept in PlayerPrefs so a later J press can send a matchInfo for the same
            // match.
            string fakeguid = MiscUtils.RandomString(24);
            PlayerPrefs.SetString("fakematch", fakeguid);
            PlayerPrefs.Save();
            // The event is handed to the socket's own handlers, so the client reacts as if the
            // server had sent it.
            JSONObject message = JSONObject.Create("{\"matchid\":\"" + fakeguid + "\",\"type\":1,\"players\":[\""
                + Singleton<GameContext>.Instance.Network.GetCredentials().userid + "\"], \"udp\":\"127.0.0.1\",\"timeout_sec\":300,\"status\":1,\"created_ts\":\"1234\"}");
            SocketIO.SocketIOEvent evt = new SocketIO.SocketIOEvent("matchInfo", message);
            Singleton<GameContext>.Instance.Network.socket.EmitEvent(evt);
        }

        // Mimic the server sending a match found message.
        if (Input.GetKeyDown(KeyCode.J))
        {
            string fakeguid = PlayerPrefs.GetString("fakematch");
            JSONObject message = JSONObject.Create("{\"matchid\":\"" + fakeguid + "\",\"type\":1,\"players\":[\"" +
                Singleton<GameContext>.Instance.Network.GetCredentials().userid + "\"], \"udp\":\"127.0.0.1\",\"timeout_sec\":300,\"status\":1}");
            SocketIO.SocketIOEvent evt = new SocketIO.SocketIOEvent("matchInfo", message);
            // The active match id is set before emitting so it is already in place when the
            // handlers run.
            Singleton<GameContext>.Instance.Player.activeMatchId = fakeguid;
            Singleton<GameContext>.Instance.Network.socket.EmitEvent(evt);
        }

        if (Input.GetKeyDown(KeyCode.P))
        {

        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            Transform gfTestingUI = GameObject.Find("Canvas").transform.FindDeepChild("GodFatherTest");
            if (gfTestingUI)
            {
                gfTestingUI.gameObject.SetActive(!gfTestingUI.gameObject.activeSelf);
            }
        }

        if (Input.GetKeyDown(KeyCode.I))
        {
            Debug.Log("Sending Emote Command");
            EmoteCommand emoteCommand = new EmoteCommand(Singleton<GameContext>.Instance.mc.myPlayer, 5);
            Singleton<GameContext>.Instance.mc.matchNetwork.SendGameCommand(emoteCommand);
        }

        // Both credential wipes need Left Alt held as well, to make an accidental press less
        // likely.
        if (Input.GetKeyDown(KeyCode.Z) && Input.GetKey(KeyCode.LeftAlt))
        {
            Debug.LogError("Deleted player credentials!");
            PlayerPrefs.SetString("userid", null);
            PlayerPrefs.SetString("secret", null);
            PlayerPrefs.Save();
        }

        if (Input.GetKeyDown(KeyCode.X) && Input.GetKey(KeyCode.LeftAlt))
        {
            Debug.LogError("Deleted standalone player credentials!");
            PlayerPrefs.SetString("userid2", null);
            PlayerPrefs.SetString("secret2", null);
            PlayerPrefs.Save();
        }
    }

    public void LoadExternalSfx()
    {
        StartCoroutine(LoadExternalSfxCoroutine());
    }

    /// <summary>
    /// Files load one after another, each awaited before the next starts; the dictionary is cleared
    /// first, so sounds removed from the folder disappear.
    /// </summary>
    IEnumerator LoadExternalSfxCoroutine()
    {
        dynamicAudioClips.Clear();
        string appDataPath = Application.dataPath;
        // Reads .ogg files from an "sfx" folder under Application.dataPath.
        string sfxPath = string.Format("{0}/{1}/", appDataPath, "sfx");
        var filepaths = Directory.GetFiles(sfxPath, "*.ogg");
        foreach (string file in filepaths)
        {
            string sfxFile = file.Split('/').Last();
            // Text up to the first dot becomes the key, so "hit.v2.ogg" becomes "hit" and a later
            // file with the same prefix overwrites it.
            string sfxName = sfxFile.Split('.')[0];
            Debug.Log("File: " + file + ", sfx file: " + sfxFile + ", sfxName : " + sfxName);
            string url = string.Format("file://{0}", file);
            WWW www = new WWW(url);
            yield return www;

            AudioClip clip = www.GetAudioClip(threeD: false, stream: false);
            www.Dispose();
            clip.name = sfxName;

            dynamicAudioClips[sfxName] = clip;
        }

        // Plays a cue once every file has loaded.
        AudioSource.PlayClipAtPoint(dynamicSfxLoadedClip, Camera.main.transform.position);
    }
}
