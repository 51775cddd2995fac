/*
 * Socket layer for Tapjoy currency. GetTapjoyCurrency asks the server for the balance and stamps
 * the request time on TapjoyManager. SetupCallbacks routes the server's tapjoyCurrency reply to
 * OnTapjoyCurrency. For each positive amount, the server is told, the player is credited and the
 * currency poll is stopped. The HUD and a reward popup update when UI exists, and state is saved.
 */
using UnityEngine;
using SocketIO;
using Tapjoy = TapjoyUnity.Tapjoy;
using Debug = UnityEngine.Debug;
using TapjoyUnity;

public class TapjoyNetwork {

	public enum Currency {
		Cash = 0,
		Chips = 1,
		BlueChips = 2
	}

	private Network network;

	public TapjoyNetwork (Network network) {
		this.network = network;
	}

	public void GetTapjoyCurrency () {
		network.socket.Emit ("getTapjoyCurrency");
		Singleton<GameContext>.Instance.tapjoyManager.ResetLastTapjoyCurrencyTimestamp ();
	}

	public void ConsumeTapjoyCurrency (Currency currency, int amount) {
		// The enum name is lowercased: Cash becomes cash and BlueChips becomes bluechips, matching
		// the reply keys read below.
		string currencyString = System.Enum.GetName(typeof(Currency), currency).ToLower();

		JSONObject data = new JSONObject ();
		data.AddField ("currency", currencyString);
		data.AddField ("amount", amount);
		network.socket.Emit ("consumeTapjoyCurrency", data);

		// The player is credited right after the emit, without waiting for a server answer.
		// BlueChips credits through AddGreenChips.
		switch (currency) {
		case Currency.Cash:
			Singleton<GameContext>.Instance.Player.AddCash (amount);
			break;
		case Currency.Chips:
			Singleton<GameContext>.Instance.Player.AddChips (amount);
			break;
		case Currency.BlueChips:
			Singleton<GameContext>.Instance.Player.AddGreenChips (amount);
			break;
		}

		Singleton<GameContext>.Instance.tapjoyManager.ResetExpectingCurrencyPhase ();
		if (Singleton<GameContext>.Instance.ui) {
			Singleton<GameContext>.Instance.ui.RefreshTopHud ();

			Popup popup = PopupController.main.Show(PopupType.TapjoyCurrencyReward);
			popup.GetComponent<TapjoyCurrencyRewardPopup>().Setup(currency, amount);
		}

		Singleton<GameContext>.Instance.Player.SaveState ();
	}

	public void SetupCallbacks() {
		network.socket.On("tapjoyCurrency", e => {
			OnTapjoyCurrency(e.data);
		});
	}

	void OnTapjoyCurrency (JSONObject data) {
		if (data != null) {
			// Amounts are truncated to int, and zero or negative amounts are skipped. One reply
			// can make up to three consume calls, each with its own popup and save.
			int cash = (int) (data["cash"].n);
			if (cash > 0) {
				ConsumeTapjoyCurrency (Currency.Cash, cash);
			}

			int chips = (int) (data["chips"].n);
			if (chips > 0) {
				ConsumeTapjoyCurrency (Currency.Chips, chips);
			}

			int bluechips = (int) (data["bluechips"].n);
			if (bluechips > 0) {
				ConsumeTapjoyCurrency (Currency.BlueChips, bluechips);
			}
		}
	}
}
