/*
 * Handles the server's answer to a 3-reel spin. A "reject" answer only logs its "reason".
 * Otherwise the "wheels" numbers go space-separated into the "Result" text, and "current_jp"
 * updates the jackpot label. When "won" is true, each key of each win's "won" object becomes a
 * LineReward for the SlotsRewardProvider, and the player state is then saved.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The 3-reel machine: shows the server's spin result and jackpot and gives what was won.
public class Slots3Reels : MonoBehaviour
{
    public void OnSpinResponse(JSONObject data)
    {
        if (data.HasField("reject"))
        {
            string reason = string.Empty;
            data.GetField(ref reason, "reason");
            Debug.Log("3-reel spin rejected: " + reason);
            return;
        }

        // Without "wheels" the list is empty, so the Result text is cleared.
        List<JSONObject> wheels = data["wheels"] != null ? data["wheels"].list : new List<JSONObject>();
        transform.FindDeepChild("Result").GetComponent<Text>().text = string.Join(" ", wheels.ConvertAll(w => (int)w.n));
        if (data.HasField("current_jp"))
        {
            UpdateJackpot((int)data["current_jp"].n);
        }

        if (!data.HasField("won") || !data["won"].b || data["wins"] == null) return;
        SlotsRewardProvider provider = GetComponent<SlotsRewardProvider>();
        int multiplier = 1;
        // Stays 1 when the field is absent and applies to every reward of this spin.
        data.GetField(ref multiplier, "multiplier");
        foreach (JSONObject win in data["wins"].list)
        {
            JSONObject won = win["won"];
            foreach (string key in won.keys)
            {
                LineReward reward = new LineReward((int)win["line"].n, (int)win["symbolid"].n, key, (int)won[key].n, multiplier);
                // Card rewards get their cards generated before the provider gives them.
                if (reward.IsCardReward()) reward.GenerateCards();
                provider.GiveReward(reward.rewardType, reward.GetTotalAmount(), reward);
            }
        }
        Singleton<GameContext>.Instance.Player.SaveState();
    }

    public void UpdateJackpot(int jackpot)
    {
        transform.FindDeepChild("Jackpot Amount Label").GetComponent<Text>().text = jackpot.ToString();
    }
}
