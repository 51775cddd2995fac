/*
 * Drives the Tapjoy SDK. After a connect succeeds, it sets the user id, retrying from Update until
 * that succeeds. It then creates ten placements and subscribes to their events. Dismissing one of
 * four reward placements grants that reward in the game. Dismissing any other placement starts a
 * two-step poll of the server currency balance. Video start mutes music temporarily, and video
 * completion or error restores it.
 */
using UnityEngine;
using System.Collections.Generic;
using TapjoyUnity;

public class TapjoyManager : MonoBehaviour {

	/// <summary>
	/// Seconds between user id retries in Update.
	/// </summary>
	private const float SET_USER_ID_RETRY_INTERVAL = 4f;
	/// <summary>
	/// Minimum gap, in GameContext Time units, between soft currency requests.
	/// </summary>
	private const int SOFT_GET_CURRENCY_INTERVAL = 60;

	public TJPlacement doubleFreeBlueChipsPlacement;
	public TJPlacement doubleMatchRewardsPlacement;
	public TJPlacement speedUpSafePlacement;
	public TJPlacement doubleGoonRewardsPlacement;

	public TJPlacement freeCashPlacement;
	public TJPlacement mainMenuPlacement;
	public TJPlacement shopMenuPlacement;
	public TJPlacement leftShopPlacement;

	public TJPlacement battleWinPlacement;
	public TJPlacement battleLosePlacement;

	private enum ExpectingCurrencyPhase {
		NotExpecting, First, Second
	}
	/// <summary>
	/// Waits for the First and Second phases, each counted from the previous step.
	/// </summary>
	private static float[] EXPECTING_CURRENCY_TIMERS = { 1f, 3f };

	private List<TJPlacement> allPlacements = new List<TJPlacement> ();

	private ExpectingCurrencyPhase expectingCurrencyPhase = ExpectingCurrencyPhase.NotExpecting;

	private bool connected = false;
	private bool setUserId = false;

	private float setUserIdTimer = 0f;
	private float expectingCurrencyTimer = 0f;

	/// <summary>
	/// Starts at 0, so the first soft request goes out once Time exceeds 60.
	/// </summary>
	private int lastTapjoyCurrencyTimestamp;

	/// <summary>
	/// Captured at video start, so only music that was playing is restored afterwards.
	/// </summary>
	private bool wasMusicEnabled;

	void Start () {
		Tapjoy.OnConnectSuccess += this.HandleConnectSuccess;
		Tapjoy.OnConnectFailure += this.HandleConnectFailure;
		Tapjoy.OnSetUserIDSuccess += this.HandleSetUserIDSuccess;
		Tapjoy.OnSetUserIDFailure += this.HandleSetUserIDFailure;

		// Starting at the interval makes the first retry fire on the first eligible frame.
		setUserIdTimer = SET_USER_ID_RETRY_INTERVAL;
	}

	void Update () {
		// Retries need a connection, no confirmed user id and a non-empty user code. They send
		// GetUserCode, while HandleConnectSuccess sends the credentials userid.
		if (this.connected && !this.setUserId && !string.IsNullOrEmpty(Singleton<GameContext>.Instance.GetUserCode())) {
			setUserIdTimer += Time.deltaTime;
			if (setUserIdTimer >= SET_USER_ID_RETRY_INTERVAL) {
				setUserIdTimer = 0f;
				Tapjoy.SetUserID (Singleton<GameContext>.Instance.GetUserCode());
			}
		}

		// The poll advances only while connected with the user id set. The timer resets at each
		// request, so each wait counts from the previous request.
		if (this.expectingCurrencyPhase != ExpectingCurrencyPhase.NotExpecting && this.connected && this.setUserId) {
			expectingCurrencyTimer += Time.deltaTime;
			float waitTime = 0f;
			if (this.expectingCurrencyPhase == ExpectingCurrencyPhase.First) {
				waitTime = EXPECTING_CURRENCY_TIMERS [0];
			} else if (this.expectingCurrencyPhase == ExpectingCurrencyPhase.Second) {
				waitTime = EXPECTING_CURRENCY_TIMERS [1];
			}
			if (expectingCurrencyTimer >= waitTime) {
				expectingCurrencyTimer = 0;
				// Example: a dismiss at t=0 gives requests at about t=1 and t=4, after which the
				// phase returns to NotExpecting.
				Singleton<GameContext>.Instance.Network.tapjoyNetwork.GetTapjoyCurrency ();
				if (this.expectingCurrencyPhase == ExpectingCurrencyPhase.First) {
					this.expectingCurrencyPhase = ExpectingCurrencyPhase.Second;
				} else if (this.expectingCurrencyPhase == ExpectingCurrencyPhase.Second) {
					this.expectingCurrencyPhase = ExpectingCurrencyPhase.NotExpecting;
				}
			}
		}
	}
		
	public void HandleConnectSuccess () {
		this.connected = true;
		Tapjoy.SetUserID (Singleton<GameContext>.Instance.Network.GetCredentials ().userid);
	}

	public void HandleConnectFailure () {
	}

	/// <summary>
	/// A second success would add another ten placements to allPlacements and subscribe every
	/// handler again.
	/// </summary>
	public void HandleSetUserIDSuccess () {
		this.setUserId = true;
		this.CreatePlacements ();

		TJPlacement.OnRequestSuccess += this.HandlePlacementRequestSuccess;
		TJPlacement.OnRequestFailure += this.HandlePlacementRequestFailure;
		TJPlacement.OnContentReady += this.HandlePlacementContentReady;
		
		TJPlacement.OnContentShow += this.HandlePlacementContentShow;
		TJPlacement.OnContentDismiss += this.HandlePlacementContentDismiss;
		
		TJPlacement.OnPurchaseRequest += this.HandleOnPurchaseRequest;
		TJPlacement.OnRewardRequest += this.HandleOnRewardRequest;

		TJPlacement.OnVideoStart += this.HandleVideoStart;
		TJPlacement.OnVideoError += this.HandleVideoError;
		TJPlacement.OnVideoComplete += this.HandleVideoComplete;
	}

	public void HandleSetUserIDFailure (string errorMessage) {
		// Setting the timer to the interval makes Update retry on its next eligible frame instead
		// of a full interval later.
		this.setUserIdTimer = SET_USER_ID_RETRY_INTERVAL;
	}

	public void HandlePlacementRequestSuccess (TJPlacement placement) {
		if (placement.IsContentAvailable()) {
		}
	}

	public void HandlePlacementRequestFailure (TJPlacement placement, string error) {
	}

	public void HandlePlacementContentReady (TJPlacement placement) {
	}

	public void HandlePlacementContentShow (TJPlacement placement) {
	}

	public void HandlePlacementContentDismiss (TJPlacement placement) {
		// Content is requested again for every dismissed placement before any reward is handled.
		placement.RequestContent ();

		// Placements are matched by reference against the fields set in CreatePlacements. Rewards
		// are granted only here, not in the reward request handler.
		if (placement == this.doubleFreeBlueChipsPlacement) {
			this.GrantDoubleFreeBlueChipsReward ();
		} else if (placement == this.doubleMatchRewardsPlacement) {
			this.GrantDoubleMatchRewards ();
		} else if (placement == this.speedUpSafePlacement) {
			this.GrantSpeedUpSafeReward ();
		} else if (placement == this.doubleGoonRewardsPlacement) {
			Singleton<GameContext>.Instance.Player.gf.GrantDoubleGoonReward ();
		} else {
			// Any other placement, such as FreeCash or the menu and battle placements, starts the
			// currency poll in Update.
			this.expectingCurrencyPhase = ExpectingCurrencyPhase.First;
		}
	}

	private void HandleOnPurchaseRequest (TJPlacement placement, TJActionRequest request, string productId) {
		// Purchase and reward requests are only marked complete; nothing is granted.
		request.Completed();
	}

	private void HandleOnRewardRequest (TJPlacement placement, TJActionRequest request, string itemId, int quantity) {
		request.Completed();
	}

	public void HandleVideoStart (TJPlacement placement) {
		this.wasMusicEnabled = AudioManager.Instance.musicEnabled;
		// If music was off, the error and completion handlers leave it alone.
		if (this.wasMusicEnabled) {
			AudioManager.Instance.SetMusicMuteTemporarily (true);
		}
	}

	public void HandleVideoError (TJPlacement placement, string message) {
		if (this.wasMusicEnabled) {
			AudioManager.Instance.SetMusicMuteTemporarily (false);
		}
	}

	public void HandleVideoComplete (TJPlacement placement) {
		if (this.wasMusicEnabled) {
			AudioManager.Instance.SetMusicMuteTemporarily (false);
		}
	}

	public void ResetExpectingCurrencyPhase () {
		this.expectingCurrencyPhase = ExpectingCurrencyPhase.NotExpecting;
		this.expectingCurrencyTimer = 0f;
	}

	public void TrySoftGetTapjoyCurrency () {
		// Example: if the last request was at 1000, a call at 1061 sends a request and a call at
		// 1060 does not. GetTapjoyCurrency stamps the time again.
		if (Singleton<GameContext>.Instance.Time - this.lastTapjoyCurrencyTimestamp > SOFT_GET_CURRENCY_INTERVAL) {
			Singleton<GameContext>.Instance.Network.tapjoyNetwork.GetTapjoyCurrency ();
		}
	}

	public void ResetLastTapjoyCurrencyTimestamp () {
		this.lastTapjoyCurrencyTimestamp = Singleton<GameContext>.Instance.Time;
	}

	public bool IsPlacementReady (TJPlacement placement) {
		// Before the first-time flow finishes, no placement counts as ready and ShowPlacement does
		// nothing.
		if (!Singleton<FtueFlow>.Instance.IsFtueFinished ()) {
			return false;
		}
		if (placement != null && placement.IsContentAvailable () && placement.IsContentReady ()) {
			return true;
		}
		return false;
	}

	public void ShowPlacement (TJPlacement placement) {
		if (placement == null || !Singleton<FtueFlow>.Instance.IsFtueFinished ()) {
			return;
		}
		if (placement.IsContentAvailable() && placement.IsContentReady()) {
			placement.ShowContent();
		}
	}

	public void RequestUnavailableContents () {
		// Only placements without content are requested. The list stays empty until the user id is
		// set.
		foreach (TJPlacement placement in this.allPlacements) {
			if (!placement.IsContentAvailable()) {
				placement.RequestContent ();
			}
		}
	}

	private void CreatePlacements () {
		// Each field is assigned and added in one step, so the fields and the list hold the same
		// objects that the dismiss handler compares.
		this.allPlacements.Add (this.doubleFreeBlueChipsPlacement = TJPlacement.CreatePlacement ("DoubleFreeBlueChips"));
		this.allPlacements.Add (this.doubleMatchRewardsPlacement = TJPlacement.CreatePlacement ("DoubleMatchRewards"));
		this.allPlacements.Add (this.speedUpSafePlacement = TJPlacement.CreatePlacement ("SpeedUpSafe"));
		this.allPlacements.Add (this.doubleGoonRewardsPlacement = TJPlacement.CreatePlacement ("DoubleGoonRewards"));
		this.allPlacements.Add (this.freeCashPlacement = TJPlacement.CreatePlacement ("FreeCash"));
		this.allPlacements.Add (this.mainMenuPlacement = TJPlacement.CreatePlacement ("MainMenu"));
		this.allPlacements.Add (this.shopMenuPlacement = TJPlacement.CreatePlacement ("ShopMenu"));
		this.allPlacements.Add (this.leftShopPlacement = TJPlacement.CreatePlacement ("LeftShop"));
		this.allPlacements.Add (this.battleWinPlacement = TJPlacement.CreatePlacement ("BattleWin"));
		this.allPlacements.Add (this.battleLosePlacement = TJPlacement.CreatePlacement ("BattleLose"));

		foreach (TJPlacement placement in this.allPlacements) {
			placement.RequestContent ();
		}
	}

	private void GrantDoubleFreeBlueChipsReward () {
		FreeGreenChips popup = FindObjectOfType<FreeGreenChips>();
		// The double reward applies only when the popup exists and is active in the hierarchy;
		// otherwise the dismiss grants nothing.
		if (popup != null && popup.gameObject.activeInHierarchy) {
			popup.UpdateDoubleReward ();
		}
	}

	private void GrantDoubleMatchRewards () {
		GameOverPanel popup = FindObjectOfType<GameOverPanel>();
		if (popup != null && popup.gameObject.activeInHierarchy) {
			popup.UpdateDoubleReward ();
		}
	}

	private void GrantSpeedUpSafeReward () {
		SafeController safeController = Singleton<GameContext>.Instance.Player.safeController;
		if (safeController != null && safeController.IsUnlockingASafe ()) {
			Safe safe = safeController.GetSafeBeingUnlocked();
			if (safe != null) {
				// Defaults to 1800 unless config has tapjoy_safe_speedup_amount. Example: a
				// startTime of 10000 becomes 8200.
				int speedUpAmount = 1800;
				if (Singleton<GameContext>.Instance.Config.ContainsCustomKey("tapjoy_safe_speedup_amount")) {
					speedUpAmount = Singleton<GameContext>.Instance.Config.GetCustomInt("tapjoy_safe_speedup_amount");
				}
				safe.startTime -= speedUpAmount;
				if (Singleton<GameContext>.Instance.ui != null) {
					Singleton<GameContext>.Instance.ui.UpdateSpeedUpSafeButton ();
				}
			}
		}
	}
}
