/*
 * Holds one player's match state and acts on it: fixed-point energy, an eight-card deck, a
 * four-slot hand of deck indices and a rotating queue of the remaining indices. Network commands
 * are executed against it through ProcessCommand, Simulate adds energy each tick, and UseCard
 * spends energy, spawns units, buildings or spells through the match controller and cycles the
 * played card. UpdateAvailableCards has to run before play, because it loads the deck, hand and
 * name and attaches the hand controller that energy and card changes notify. It also logs match
 * and deck analytics, rolls crate rewards and reports earned currency as JSON.
 */
using Lockstep;

using System;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.AI;

[Serializable]
public class MatchProcessor : CommandProcessor
{
	#region Container members
	/// <summary>
	/// Energy values are FixedMath fixed-point longs; an energyMultiplier of 0.5 means half an
	/// energy unit per unit of simulated time.
	/// </summary>
	[FixedNumber]public long energy = FixedMath.Create(10);
	/// <summary>
	/// Energy set aside by ReserveEnergy and released by ClearReserve; it lowers GetAvailableEnergy
	/// but not energy itself.
	/// </summary>
	[FixedNumber]public long reservedEnergy = FixedMath.Create(0);
	[FixedNumber]public long maxEnergy = FixedMath.Create(10);
	[FixedNumber]public long energyMultiplier = FixedMath.Create(.5);

    /// <summary>
    /// hand stores indices into deck, not cards, so slot values run from 0 to 7.
    /// </summary>
    [SerializeField] public Card[] deck = new Card[8];
    [SerializeField] public int[] hand = new int[4];
	#endregion

	#region Class members
    public string name = string.Empty;

    private HandController handController;
    [SerializeField] private MatchController matchController;
    private EmoteController emoteController;

    /// <summary>
    /// Deck indices not in the hand, in the order they will be drawn.
    /// </summary>
    private Queue<int> handQueue;
    public int level = 0;
    public int reputation = 0;

    private int earnedCash = 0;
    private int earnedChips = 0;

    /// <summary>
    /// -1 marks the boost as not yet computed; GetGodfatherBoost caches its result here.
    /// </summary>
    private long godfatherBoost = -1;

	private int playerId;

	private bool alive = true;

	private Dictionary<string, int> cardUsage;

	private long time = 0;
	/// <summary>
	/// With the existing comment's scale, one fixed-point unit is 65536, since 120 × 65536 =
	/// 7864320.
	/// </summary>
	private const long doubleTokenSeconds = 7864320L; // 120 in fixed-point
	private bool doubleTokensEnabled = false;
    #endregion

    #region Public methods

    public MatchProcessor()
    {
    }

	public void SetPlayerId(int id)
	{
		playerId = id;
		// Also resets the per-card play counts, so calling it again clears usage gathered so far.
		cardUsage = new Dictionary<string, int>();

		emoteController = GameObject.Find("Canvas").transform.FindDeepChild("EmotePanel").GetComponent<EmoteController>();
	}

    public override void ProcessCommand(GameNetwork.Command command)
	{
        // Each command carries its own effect and applies it to this processor.
        command.Execute(this);
	}

	public override void Simulate(long delta)
	{
		// Energy gain scales with the step length: a delta of 0.5 at multiplier 0.5 adds 0.25.
		AddEnergy(FixedMath.Mul(delta, energyMultiplier));

		// Double Tokens Logic
		time += delta;
		// Once total simulated time reaches 120, the gain rate doubles from 0.5 to 1 and stays
		// there for the rest of the match.
		if (!doubleTokensEnabled && time >= doubleTokenSeconds)
		{
			doubleTokensEnabled = true;

			energyMultiplier *= 2;
		}
	}

	public void OnDefeated(int simulationStep)
	{
		alive = false;
		// Marks the player dead for IsAlive and tells the hand UI.
		handController.OnPlayerDestroyed();
	}

	public void AddEnergy(long energy, bool allowOverride = false)
	{
		// Nothing is added while energy is at or above the cap, even with allowOverride; the
		// override only lets one addition go past the cap.
		if (this.energy < maxEnergy)
		{
			var precheck = FixedMath.ToInt(FixedMath.Floor(this.energy + energy));
			int preflooredEnergy = FixedMath.ToInt(FixedMath.Floor(this.energy));
			// passedInt is true when the addition crosses a whole number: 3.8 + 0.5 floors to 4
			// against 3, so the hand is notified, while 3.2 + 0.5 stays at 3 and does not notify.
			// It is computed before clamping, so 9.8 + 0.5 with a cap of 10 still counts.
			bool passedInt = precheck - preflooredEnergy >= 1;

			this.energy += energy;
			if (!allowOverride)
				this.energy = FixedMath.Min(this.energy, maxEnergy);

			if (passedInt && handController.isHandShown)
			{
				// Passes the increment, not the new total, and only while the hand is shown.
				handController.OnEnergyGained(energy);
			}	
		}
	}

	public Card GetCardFromDeck(int deckIndex)
	{
        return deck[deckIndex];
	}

	public int GetCardIdFromHand(int handIndex)
	{
        return hand[handIndex];
	}

	public Card GetCardFromHand(int handIndex)
	{
        return deck[GetCardIdFromHand(handIndex)];
	}

	public HandController GetHandController()
	{
		return handController;
	}

	public bool IsAlive()
	{
		return alive;
	}

    public long GetAvailableEnergy()
    {
        return energy - reservedEnergy;
    }

    public void ReserveEnergy(long energy)
    {
        reservedEnergy += energy;
        // Reserving notifies the hand as energy used; ClearReserve releases the same amount
        // without a notification.
        handController.OnEnergyUsed(energy);
    }

    public void ClearReserve(long energy)
    {
        reservedEnergy -= energy;
    }

    public virtual void UseCard(UseCardCommand command)
    {
        // Hand slots out of range in a command are ignored.
        if (command.handId < 0 || command.handId >= hand.Length)
            return;

        var card = GetCardFromHand(command.handId);
        UseCard(card, command.position, command.playerId, command.handId);
        // The hand UI refreshes the slot even if UseCard declined the card for lack of energy.
        handController.UpdateHand(command.handId);
    }

    public void GenerateStartingHand()
    {
        // Draws four distinct deck indices without replacement: if the first draw picks position
        // 2, slot 0 gets 2 and the list shrinks to seven entries.
        var range = new List<int>{ 0, 1, 2, 3, 4, 5, 6, 7 };
        for (var i = 0; i < hand.Length; i++)
        {
            var id = Rand.Range(range.Count);
            var value = range[id];
            // Removing by value matches removing by position here, because the list holds no
            // duplicates.
            range.Remove(value);
            hand[i] = value;
        }
    }

    public void UpdateAvailableCards(HandController controller, int id)
    {
        // Online match types load the deck from server match data and deal a random hand; other
        // types copy the local active deck and leave hand as it is.
        if (GameContext.Instance.matchType == MatchController.MatchType.Online
            || GameContext.Instance.matchType == MatchController.MatchType.FakeOnline)
        {
            CreatePlayerCardsFromMatchData(id);
            GenerateStartingHand();
        }
        else
        {
            SetOfflineCards();
        }

        SetPlayersName(id);

        // The controller is set before UpdateCardsQueue, which needs it to show the next card.
        handController = controller;
        handController.Init(this, id);

        handQueue = new Queue<int>();

        UpdateCardsQueue();
    }

    public void UpdateCardsQueue()
    {
        handQueue.Clear();
        // Queues the deck indices missing from the hand in ascending order: a hand of {2,5,0,7}
        // leaves the queue 1,3,4,6.
        for (var i = 0; i < deck.Length; ++i)
        {
            var enqueue = true;
            foreach (var index in hand)
                if (index == i)
                {
                    enqueue = false;
                    break;
                }

            if (enqueue)
                handQueue.Enqueue(i);
        }

        UpdateNextCard();
    }

    public void Dequeue(int handId)
    {
        // The played card goes to the back of the queue and the front card takes its slot: with
        // queue 1,3,4,6 and the slot holding 5, the slot gets 1 and the queue becomes 3,4,6,5.
        var card = hand[handId];
        handQueue.Enqueue(card);

        var nextCard = handQueue.Dequeue();
        hand[handId] = nextCard;

        UpdateNextCard();
    }

    public int GetPlayerId()
    {
        return playerId;
    }

    public string GetUserIdFromPlayerId(int playerId)
    {
        // A player index past the end of the players list falls back to player 0.
        if (GameContext.Instance.Match["players"].list.Count <= playerId)
            playerId = 0;
        return GameContext.Instance.Match["players"].list[playerId].str;
    }

    public JSONObject GetPlayerDataFromPlayerId(int playerId)
    {
        var userId = GetUserIdFromPlayerId(playerId);
        // Player data is looked up by user id under initdata.
        return GameContext.Instance.Match["initdata"][userId];
    }

    public Dictionary<string, int> GetCardUsage()
    {
        return cardUsage;
    }

    #endregion

    #region Private methods

    private void UpdateNextCard()
    {
        if (handQueue.Count > 0)
        {
            // Shows the front of the queue as the upcoming card; an empty queue shows nothing.
            handController.Next(deck[handQueue.Peek()]);
        }
    }

    private void SetOfflineCards()
    {
        var p = GameContext.Instance.Player;
        level = p.level;
        reputation = p.reputation;

        // Fills as many deck slots as the active deck row has, mapping each entry through the
        // player's card collection.
        for (var i = 0; i < p.decks.GetLength(1); i++)
            deck[i] = p.cards[p.decks[p.activeDeck, i]];
    }

    private void CreatePlayerCardsFromMatchData(int playerId)
    {
        var playerObject = GetPlayerDataFromPlayerId(playerId);

        JSONObject cardList = playerObject["cards"];
        level = (int) playerObject["level"].n;
        reputation = (int) playerObject["rating"].n;
        // Exactly eight cards are read, matching the deck size.
        for (var i = 0; i < 8; i++)
        {
            var cardObject = cardList[i];
            var card = new Card(cardObject["id"].str, cardObject, true);

            deck[i] = card;
        }
    }

    public void LogMatchResult(MatchController.GameResult gameResult)
    {
        var type = GameContext.Instance.mc.gameType;

        switch (type)
        {
        case MatchController.GameType.Versus:
            // Won only if the reported winner matches this player's index; a draw overrides either
            // result.
            bool won = gameResult.Equals(MatchController.GameResult.Player0Won) && playerId.Equals(0);
            won |= gameResult.Equals(MatchController.GameResult.Player1Won) && playerId.Equals(1);
            string outcome = won ? "Won" : "Lost";

            if (gameResult.Equals(MatchController.GameResult.Draw1v1))
                outcome = "Draw";

            string action = GameContext.Instance.matchType != MatchController.MatchType.Training ? "Played" : "Training_Played";
            GameContext.Instance.GA.LogEvent(GAWrapper.EventCategory.Versus, action, outcome, 1L);
            break;

        case MatchController.GameType.Coop:
            // Teams are players 0 and 3 against 1 and 2; a team win is reported as both members'
            // flags combined, and Equals needs that exact combination.
            const MatchController.GameResult TEAM_ONE = MatchController.GameResult.Player0Won | MatchController.GameResult.Player3Won;
            const MatchController.GameResult TEAM_TWO = MatchController.GameResult.Player1Won | MatchController.GameResult.Player2Won;

            bool won1 = gameResult.Equals(TEAM_ONE) && (playerId.Equals(0) || playerId.Equals(3));
            bool won2 = gameResult.Equals(TEAM_TWO) && (playerId.Equals(1) || playerId.Equals(2));
            string coopOutcome = won1 || won2 ? "Won" : "Lost";

            if (gameResult == MatchController.GameResult.Draw2v2)
                coopOutcome = "Draw";

            GameContext.Instance.GA.LogEvent(GAWrapper.EventCategory.Coop, "Played", coopOutcome, 1L);
            break;

        case MatchController.GameType.Deathmatch:
            // The outcome depends on whether this player's HQ still stands; the event value is the
            // number of crown buildings this player captured.
            var dmOutcome = !matchController.hqsAlive[playerId] ? "Defeated" : "Survived";

            int crownsCaptured = 0;
            var crownBuildings = MonoBehaviour.FindObjectsOfType<CrownBuilding>();
            foreach (var crown in crownBuildings)
                crownsCaptured += crown.capturedBy == playerId ? 1 : 0;

            GameContext.Instance.GA.LogEvent(GAWrapper.EventCategory.Deathmatch, "Played", dmOutcome, crownsCaptured);
            break;

        default:
            UnityEngine.Debug.LogError("GameType doesn't contain an implementation for sending match result analytics to Google.");
            break;
        }
    }

    public void LogDeckUsage()
    {
        // Training matches log under separate action names.
        string action = GameContext.Instance.matchType != MatchController.MatchType.Training ? "Deck" : "Training_Deck";

        // Logs one event per card with its play count, then adds the counts to the player's
        // lifetime totals.
        foreach (var card in GetCardUsage())
        {
            string cardId = card.Key;
            int numPlayed = card.Value;

            GameContext.Instance.GA.LogEvent(GAWrapper.EventCategory.Match, action, cardId, numPlayed);
        }

        GameContext.Instance.Player.AddCardUsage(GetCardUsage());
    }

    private void SetPlayersName(int playerId)
    {
        if (GameContext.Instance.matchType == MatchController.MatchType.Online
            || GameContext.Instance.matchType == MatchController.MatchType.FakeOnline)
        {
            var playerObject = GetPlayerDataFromPlayerId(playerId);
            // Online, the name comes from the player's match data; otherwise the local player uses
            // the profile name and every other index is labelled as the trainer.
            playerObject.GetField(ref name, "name");
        }
        else
        {
            name = GameContext.Instance.mc.myPlayer != playerId ? 
                LocalizedString.StringExtension.T("Trainer", "TRAINER") :
                GameContext.Instance.Player.name;
        }
    }

    public long GetGodfatherBoost()
    {
        // Computed on the first call and cached: online players with godfather data get a
        // multiplier from its reputation, and everyone else gets FixedMath.One.
        if (godfatherBoost == -1)
        {
            if (GameContext.Instance.matchType == MatchController.MatchType.Online || GameContext.Instance.matchType == MatchController.MatchType.FakeOnline)
            {
                var playerObject = GetPlayerDataFromPlayerId(playerId);

                int godfatherRep = 0;
                if (playerObject.HasField("godfather"))
                {
                    godfatherRep = (int) playerObject["godfather"]["reputation"].n;
                    godfatherBoost = GodfatherUtil.GetBattlePowerMultiplierFromRep(godfatherRep);
                }
                else
                    godfatherBoost = FixedMath.One;
            }
            else
            {
                godfatherBoost = FixedMath.One;
            }
        }

        return godfatherBoost;
    }

    public void UseCard(Card card, Vector2d position, int playerId, int handId, bool ignoreEnergy = false)
    {
        var cost = card.GetSummonCost();
        // ignoreEnergy both skips the cost check and leaves energy untouched; a card that cannot
        // be paid for does nothing, and the hand does not rotate.
        if (cost <= energy || ignoreEnergy)
        {
            if (!ignoreEnergy)
                energy -= card.GetSummonCost();

            if (card.type == CardType.Unit)
            {
                List<MapObject> units = new List<MapObject>();
                // The card's cost is split evenly as token value across its units: a cost of 6
                // with 3 units gives 2 each.
                long tokenValue = cost / card.GetNumUnitsToSpawn();

                GameObject obj = null;
                int i;
                Vector2d offset;
                MapObject mapObject;
                for (i = 0; i < card.GetNumUnitsToSpawn(); ++i)
                {
                    offset = Vector2d.zero;
                    obj = card.CreateUnit(i);

                    // A single unit spawns at the point itself; groups use Card.offsets scaled by
                    // each unit's radius.
                    if (card.GetNumUnitsToSpawn() > 1)
                    {
                        offset = Card.offsets[i];
                    }

                    matchController.SpawnCardUnit(playerId, obj, position + offset * obj.GetComponent<MapObject>().GetRadius());

                    mapObject = obj.GetComponent<MapObject>();
                    mapObject.SetTokenValue(tokenValue);
                    units.Add(mapObject);
                }

                // Create activator
                var infoCanvasTransform = GameObject.Find("InfoCanvas").transform;
                // The unit activator is parented to InfoCanvas, reset to unit scale and registered
                // with the simulator before Setup.
                var activatorGameObject = UnityEngine.Object.Instantiate(GSResources.Load("Prefabs/DeployActivator") as GameObject, infoCanvasTransform);
                activatorGameObject.transform.localScale = Vector3.one;
                var activator = activatorGameObject.GetComponent<DeployActivator>();
                matchController.simulator.CreateObject(activator);

                activator.Setup(card.GetDeployTime(), units, playerId);
                // Placed at the nearest placeable spot for the last spawned unit, and the spawn
                // sound plays through the first unit's audio source.
                activator.transform.position = matchController.map.FindClosestPlacablePosition(position, obj, playerId).ToVector3();
                card.data.spawnSound.Play(units[0].audioSource);
            }
            else if (card.type == CardType.Building)
            {
                GameObject building = card.CreateBuilding();
                matchController.SpawnCardBuilding(playerId, building, position);

                GameObject activatorObject = UnityEngine.Object.Instantiate(GSResources.Load("Prefabs/DeployActivator") as GameObject);
                DeployActivator activator = activatorObject.GetComponent<DeployActivator>();
                matchController.simulator.CreateObject(activator);

                MapObject buildingObj = building.GetComponent<MapObject>();
                // A building carries the full card cost as its token value.
                buildingObj.SetTokenValue(cost);

                var buildingList = new List<MapObject>();
                buildingList.Add(buildingObj);

                activator.Setup(card.GetDeployTime(), buildingList, playerId);
                activator.transform.position = matchController.map.FindClosestPlacablePosition(position, building, playerId).ToVector3();
                card.data.spawnSound.Play(buildingObj.audioSource);
            }
            else if (card.type == CardType.Spell)
            {
                // Spells spawn directly, with no deploy activator, and play their sound through
                // the audio manager.
                GameObject spell = card.CreateSpell();
                matchController.SpawnCardSpell(playerId, spell, position);
                AudioManager.Instance.PlaySound(card.data.spawnSound);
            }

            // Play counts and the hand rotation happen only after a card has been paid for and
            // spawned.
            cardUsage.Increment(card.id);

            Dequeue(handId);
        }
    }


    public void ShowEmote(int playerId, int emoteId)
    {
        // Emotes are shown only when the simulator renders visuals.
        if (matchController.simulator.VisualsEnabled())
            emoteController.ShowEmote(playerId, emoteId);
    }

	public void AddEarnedCash(int amount)
	{
		earnedCash += amount;
	}

	public void AddEarnedChips(int amount)
	{
		earnedChips += amount;
	}

    public int RollCrateCash()
    {
        // Without match data, crates yield nothing.
        if (GameContext.Instance.Match)
        {
            JSONObject playerObject = GetPlayerDataFromPlayerId(playerId);
            int playerReputation = (int)playerObject["rating"].n;
            var city = GameContext.Instance.Player.GetCityFromReputation(playerReputation);

            // Both bounds grow with the city tier from rating: city 3 gives Range(16, 22).
            int baseCash = 10 + 2 * city;
            int randomBonus = 15 + 2 * city;

            return Rand.Range(baseCash, randomBonus + 1);
        }

        return 0;
    }

    public int RollCrateChips()
    {
        if (GameContext.Instance.Match)
        {
            JSONObject playerObject = GetPlayerDataFromPlayerId(playerId);
            int playerReputation = (int)playerObject["rating"].n;
            var city = GameContext.Instance.Player.GetCityFromReputation(playerReputation);

            // City 5 gives 1 + floor(5 / 4) = 2 and 1 + floor(6 / 2) = 4, so the call is Range(2,
            // 5).
            int baseChips = 1 + UnityEngine.Mathf.FloorToInt(city / 4);
            int randomBonus = 1 + UnityEngine.Mathf.FloorToInt((city + 1) / 2);

            return Rand.Range(baseChips, randomBonus + 1);
        }

        return 0;
    }
    #endregion

	public JSONObject GenerateJson()
	{
		// Reports only the earned cash and chips totals.
		JSONObject json = new JSONObject();
		json.AddField("earnedCash", earnedCash);
		json.AddField("earnedChips", earnedChips);
		return json;
	}
}
