/*
 * Tracks the player's tutorial progress as one FtuePart value and, from it, picks which tutorial
 * scene to load at startup and when a battle starts. A part counts as completed when it comes
 * before currentPart or when the tutorial is disabled or finished. CompletePart moves currentPart
 * one past the given part and saves player state.
 */
using UnityEngine;

/// <summary>
/// controlls the flow of the ftue (first-time user experience.) 
/// manages the start and completion of each part and gets player callbacks to control starting each part of the ftue.
/// </summary>
public class FtueFlow : Singleton<FtueFlow>
{
	public enum FtuePart
	{
		Intro,
		Battle1,
		CardUpgrade,
		Battle2,

		Slots,
		Battle3,
		Godfather,

		Finished
	}

	public FtuePart currentPart;
	public bool isEnabled = true;

	public bool isGoonCashCollected = false;
    public bool ftueSlotsSpin1;
    public bool ftueSlotsSpin2;

	/// <summary>
	/// Release builds always enable the tutorial; debug builds take the setting from the Startup
	/// object in the scene.
	/// </summary>
	public FtueFlow() {
        if (!Debug.isDebugBuild)
        {
            isEnabled = true;
        }
        else
        {
            isEnabled = FindObjectOfType<Startup>().enableTutorial;
        }
	}
    
	public void Start()
	{
		// Scene choice follows the enum order. A player with Slots done but Battle3 not done
		// matches no branch, and the next part comes from StartBattle instead.
		if(isEnabled && currentPart != FtuePart.Finished)
		{
			if(!IsCompleted(FtuePart.Intro))
			{
				GoonSquadSceneManager.active.LoadScene("ftue_intro", true);
			}
			else if(!IsCompleted(FtuePart.CardUpgrade))
			{
				GoonSquadSceneManager.active.LoadScene("ftue_card_upgrade", true);
			}
			else if(!IsCompleted(FtuePart.Slots))
			{
				GoonSquadSceneManager.active.LoadScene("ftue_slots", true);
			}
			else if(IsCompleted(FtuePart.Battle3) && !IsCompleted(FtuePart.Godfather))
			{
				GoonSquadSceneManager.active.LoadScene("ftue_godfather", true);
			}
		}
	}

	public void StartBattle()
	{
		if (isEnabled && currentPart != FtuePart.Finished) {
			if (!IsCompleted(FtuePart.Battle1)) {
				GoonSquadSceneManager.active.LoadScene ("ftue_battle_1", true);
			} else if (!IsCompleted (FtuePart.Battle2)) {
				GoonSquadSceneManager.active.LoadScene ("ftue_battle_2", true);
			} else if(!IsCompleted(FtuePart.Battle3))
			{
				GoonSquadSceneManager.active.LoadScene ("ftue_battle_3", true);
			}
		}
	}
    
	/// <summary>
	/// Example: with currentPart = Battle2 (3), Intro, Battle1 and CardUpgrade (0 to 2) are
	/// completed, while Battle2 and later are not.
	/// </summary>
	public bool IsCompleted(FtuePart part) {
		return IsFtueFinished() || part < currentPart  ;
	}
	public bool IsFtueFinished() {
		return !isEnabled || currentPart == FtuePart.Finished;
	}
    
	public void CompletePart(FtuePart part) {
		// Example: CompletePart(CardUpgrade) sets currentPart to Battle2 (2 + 1). Only
		// CompletePart(Finished) gives 8, which is clamped back to Finished and starts the
		// leaderboard shine; CompletePart(Godfather) reaches Finished without it.
		int newFtuePart = (int)part + 1;
		if (newFtuePart > (int)FtuePart.Finished) {
			newFtuePart = (int)FtuePart.Finished;
			Singleton<GameContext>.Instance.Player.isLeaderboardsShining = true;
			if(Singleton<GameContext>.Instance.ui)
			{
				Transform btn = Singleton<GameContext>.Instance.ui.transform.FindDeepChild("LeaderboardBtn");
				if(btn)
					btn.GetComponent<LeaderboardButton>().StartShining();
			}
		}
		currentPart = (FtuePart)newFtuePart;
        Singleton<GameContext>.Instance.Player.SaveState();
	}
}
