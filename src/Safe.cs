/*
 * Models one safe as a small state machine: Locked, then Unlocking once StartUnlock stamps the
 * start time and duration, then Unlocked either by time or by paying chips. The remaining time is
 * derived from the context clock, and the chip cost comes from the remaining time. Open rolls the
 * drop tables and credits cards, cash, and chips for skull safes to the player. It returns what
 * was awarded. Serialize and Deserialize store the timing fields only while the safe is Unlocking.
 */
using UnityEngine;
using System.Collections.Generic;

public class Safe {
    public Safe.Status status;
    [Tooltip("The city that this safe is gained from")]
    public int city;
    public Safe.Type type;
    [Tooltip("Unix timestamp of when the safe was started to be unlocked")]
    public int startTime;
    [Tooltip("Safe unlock time")]
    public int unlockTime;

    public Safe(JSONObject data) {
        Deserialize(data);
    }

    public Safe(Safe.Type type, int city, Safe.Status status) {
        this.type = type;
        this.city = city;
        this.status = status;
    }

    /// <summary>
    /// CanReduceSafeTime is checked before RecordReducedTimeSafe, and the record happens even when
    /// the config key is absent and the default time is kept.
    /// </summary>
    public void StartUnlock() {
        status = Status.Unlocking;
        startTime = Singleton<GameContext>.Instance.Time;
        unlockTime = SafeUtils.UnlockTimes[type];
            //Reducateable time
        if (Singleton<GameContext>.Instance.Player.CanReduceSafeTime(type)) {
            Singleton<GameContext>.Instance.Player.RecordReducedTimeSafe();
            if(Singleton<GameContext>.Instance.Config.ContainsCustomKey("reduced_time_safe_unlock_time")) {
                unlockTime = Singleton<GameContext>.Instance.Config.GetCustomInt("reduced_time_safe_unlock_time");
            }
        }
    }

    /// <summary>
    /// Any remaining time of zero or less unlocks the safe, so overdue safes unlock on the next
    /// call.
    /// </summary>
    public bool TryUnlockByTime() {
        if(this.GetRemainingUnlockTime() <= 0) {
            this.status = Status.Unlocked;
            return true;
        }
        return false;
    }

    public bool TryUnlockByChips() {
        if(this.status == Status.Locked || this.status == Status.Unlocking) {
            int cost = this.GetChipsUnlockCost();
            // Chips are paid only after the balance check passes; if it fails, the status does not
            // change.
            if(Singleton<GameContext>.Instance.Player.HaveChips(cost, true)) {
                Singleton<GameContext>.Instance.Player.PayChips(cost);
                this.status = Status.Unlocked;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A Locked safe reports its full duration, because the countdown starts only in StartUnlock.
    /// Skull safes use the table time instead of the stored unlockTime. Example: start 1000,
    /// unlockTime 3600, now 2000 gives 2600.
    /// </summary>
    public virtual int GetRemainingUnlockTime() {
        if(status == Status.Locked) {
            //Reducateable time
            if(Singleton<GameContext>.Instance.Player.CanReduceSafeTime(type)) {
                int defaultTime = SafeUtils.UnlockTimes[type];
                if(Singleton<GameContext>.Instance.Config.ContainsCustomKey("reduced_time_safe_unlock_time")) {
                    defaultTime = Singleton<GameContext>.Instance.Config.GetCustomInt("reduced_time_safe_unlock_time");
                }
                return defaultTime;
            }
            return SafeUtils.UnlockTimes[type];
        }
        if (type == Safe.Type.Skull) {
            return startTime + SafeUtils.UnlockTimes[type] - Singleton<GameContext>.Instance.Time;
        }
        return startTime + unlockTime - Singleton<GameContext>.Instance.Time;
    }

	public virtual Dictionary<string, int> Open(int multiplier = 1) {
		Player player = Singleton<GameContext>.Instance.Player;

		// Skull safes take the player's current city; other types keep their own city, and both go
		// through GetCityCheck.
		this.city = this.type != Type.Skull ? this.city :  player.GetCurrentCity();
		this.city = SafeUtils.GetCityCheck(this.type, this.city);
		List<SafeUtils.SafeContentList> contentLists = SafeUtils.DropTables[type][city].content;
		SafeUtils.SafeContentList contentList = SafeUtils.RollContentList(contentLists);
		Dictionary<string, int> rewards = new Dictionary<string, int>();
		foreach(SafeUtils.SafeContent content in contentList.list) {
			KeyValuePair<string, int> reward = SafeUtils.RollSafeContent(content, city);
            // Zero rolls are dropped, and the multiplier applies to card counts only.
            if(reward.Value > 0) {
                if (!rewards.ContainsKey(reward.Key)) {
                    rewards[reward.Key] = 0;
                }
                rewards[reward.Key] += reward.Value * multiplier;
            }
		}

		//Add new cards
		foreach(string key in rewards.Keys) {
			player.cards[key].AddCards(rewards[key]);
		}

		//Get gold
		KeyValuePair<int, int> goldRange = SafeUtils.GetMinMaxGoldInSafe(this.type, this.city);
		//Roll gold
		int goldReward = UnityEngine.Random.Range(goldRange.Key, goldRange.Value);
        // The reported cash is the raw roll, before any godfather cut or bonus.
        rewards[SafeReward.Cash.Value] = goldReward;

        if (player.gf.HasGodfather()) {
            // Example: roll 100, cut 10 leaves 90; a multiplier of 1.2 adds RoundToInt(90 × 0.2) =
            // 18, so 108 is credited.
            int godfatherCut = GodfatherUtil.GetGodfatherCut(goldReward);
            goldReward -= godfatherCut;
            Singleton<GameContext>.Instance.Network.gfNetwork.SendGangTax(godfatherCut);
            //add godfather rep share
            JSONObject gfState = Singleton<GameContext>.Instance.Network.playerStates[Singleton<GameContext>.Instance.Player.gf.GetGodfatherId()];
            if (gfState != null) {
                int godfatherRep = (int)gfState["reputation"].n;
                goldReward += Mathf.RoundToInt(goldReward * (GodfatherUtil.GetCashMultiplierFromRep(godfatherRep) - 1f));
            }
        }

		//Award cash
		player.AddCash(goldReward);

		//Add chips if skull
		if (this.type == Type.Skull) {
			int chipsReward = SafeUtils.RollSkullChips();
            rewards[SafeReward.Chips.Value] = chipsReward;
			player.AddChips(chipsReward);
		}

		Singleton<GameContext>.Instance.GA.LogEvent(GAWrapper.EventCategory.Safes, "Opened", this.type.ToString());
		Singleton<GameContext>.Instance.Player.infoStats.numSafesOpened.Increment(this.type);

		Singleton<ViceAchievements>.Instance.RecordProgress(ViceAchievements.Type.SafeOpening, new CountProgressValue(1));
		return rewards;
	}

    public virtual SafeUtils.SafeContentList GetFirstContentList() {
        city = SafeUtils.GetCityCheck(type, city);
        return SafeUtils.DropTables[type][city].content[0];
    }

	public virtual JSONObject Serialize() {
		JSONObject root = new JSONObject();
		// Type and status are stored as enum integers, so reordering either enum changes the
		// meaning of saved safes.
		root.AddField("type", (int)type);
		root.AddField("status", (int)status);
		root.AddField("city", city);
		if (status == Safe.Status.Unlocking) {
            root.AddField("startTime", startTime.ToString());
            root.AddField("unlockTime", unlockTime.ToString());
		}
		return root;
	}

	public virtual void Deserialize(JSONObject data) {
		// A falsy data object leaves every field at its default value.
		if(!data) return;
		
		type = (Type)(int)data.GetField("type").n;
		status = (Status)(int)data.GetField("status").n;
        data.GetField(ref city, "city");

		if (status == Safe.Status.Unlocking) {
			startTime = int.Parse(data["startTime"].str);
			// Without unlockTime, the current value of the field is kept.
			if (data.HasField("unlockTime")) {
				unlockTime = int.Parse(data["unlockTime"].str);
			}
		}
	}

    public int GetChipsUnlockCost() {
        if (status == Status.Locked || status == Status.Unlocking) {
            float rate = Singleton<GameContext>.Instance.Player.safeController.secondsToChipsRate;
            // Example: 2600 seconds at a rate of 60 is 43.33, which rounds up to 44 chips.
            return Mathf.CeilToInt(this.GetRemainingUnlockTime() / rate);
        }
        return 0;
    }

    public int GetNumCardsInside() {
        return SafeUtils.GetNumCardsInContentList(GetFirstContentList());
   }

    public override string ToString() {
        return string.Format("[Safe] " + type.ToString() + ", " + status.ToString() + ", city: " + this.city);
    }

    public enum Status {
        None,
        Locked,
        Unlocking,
        Unlocked
    }

	public enum Type {
        None,
		Regular,
		Reinforced,
		Titanium,
		Golden,
        Skull,
        Emerald
	}
}
