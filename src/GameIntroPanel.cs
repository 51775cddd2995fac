/*
 * Shows a match intro panel. ShowIntro loads the prefab named after the current game type, places
 * it under the Canvas object and fills in arena and player details. The panel removes itself once
 * its animation has played through.
 */
using UnityEngine;
using UnityEngine.UI;
using Lockstep;

public class GameIntroPanel : MonoBehaviour 
{
	private Animator animator;

	private Text playerRedName;
	private Text playerBlueName;
	private Text playerRedLevel;
	private Text playerBlueLevel;

	private Text arenaNameText;
	private Text arenaText;
	
	void Awake()
	{	
		arenaNameText = transform.FindDeepChild ("ArenaNameText").GetComponent<Text> ();
		arenaText = transform.FindDeepChild ("ArenaTypeText").GetComponent<Text> ();

		// The Player0 and Player1 slots are cached for the versus layout; other modes look up
		// slots by index.
		playerRedName = transform.FindDeepChild("Player0Name").GetComponent<Text>();
		playerBlueName = transform.FindDeepChild("Player1Name").GetComponent<Text>();
		playerRedLevel = transform.FindDeepChild("Player0/Items/Level/LevelText").GetComponent<Text>();
		playerBlueLevel = transform.FindDeepChild("Player1/Items/Level/LevelText").GetComponent<Text>();
		
		animator = GetComponent<Animator>();
	}

	void Update()
	{
		// normalizedTime passes 1 after the first full run of the layer 0 state, and the panel
		// then destroys itself.
		if(animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1)
		{			
			Destroy(this.gameObject);
		}
	}

	public static void ShowIntro(JSONObject data)
	{		
		MatchController.GameType type = Singleton<GameContext>.Instance.mc.gameType;

		GameIntroPanel panel = CreatePanel(type);		
		panel.UpdatePanelInfo(type);
	}

	private static GameIntroPanel CreatePanel(MatchController.GameType type)
	{
		GameObject canvas = GameObject.Find ("Canvas");
		// The prefab path ends with the game type name, e.g. GameIntroPanelVersus.
		GameObject gameIntro = GSResources.Load<GameObject>("Prefabs/UI/Battle/GameIntroPanels/GameIntroPanel" + type.ToString());
		GameObject instance = GameObject.Instantiate(gameIntro, canvas.transform, false);
		
		return instance.GetComponent<GameIntroPanel>();
	}

	private void UpdatePanelInfo(MatchController.GameType type)
	{
		this.arenaNameText.text = ArenaUtil.Arenas[Singleton<GameContext>.Instance.mc.city].name;

		// Coop and Deathmatch replace the arena name with their own arena and fill one slot per
		// player, tinted with that player's team colour.
		if (type != MatchController.GameType.Versus)
		{	
			this.arenaNameText.text = (type == MatchController.GameType.Coop) ? ArenaUtil.GetCoopArena().name : ArenaUtil.GetDMArena().name;
			this.arenaText.gameObject.SetActive (true);

			MatchController mc = Singleton<GameContext>.Instance.mc;

			for (int i = 0; i < mc.players.Length; ++i)
			{				
				this.transform.FindDeepChild ("Player" + i + "Name").GetComponent<Text>().text = mc.players[i].name;
				this.transform.FindDeepChild ("Player" + i +  "/Items/Level/LevelText").GetComponent<Text> ().text = mc.players[i].level.ToString ();

				this.transform.FindDeepChild ("Player" + i).GetComponent<Image> ().color = GameUtil.Instance.GetTeamColor (i, playerId: -1);
			}
		}
		else
		{			

			// Versus always shows the local player in the Player0 slots: with myPlayer 1, Player0
			// shows players[1] and Player1 shows players[0].
			int myPlayerIndex = Singleton<GameContext>.Instance.mc.myPlayer;
			playerRedName.text = Singleton<GameContext>.Instance.mc.players[myPlayerIndex].name;
			playerBlueName.text =  Singleton<GameContext>.Instance.mc.players[1-myPlayerIndex].name;

			playerRedLevel.text = Singleton<GameContext>.Instance.mc.players[myPlayerIndex].level.ToString();
			playerBlueLevel.text = Singleton<GameContext>.Instance.mc.players[1 - myPlayerIndex].level.ToString();
		}
	}
}
