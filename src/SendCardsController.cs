/*
 * Lets the player gift cards to another user. It lists the player's cards that the recipient has
 * unlocked, each capped per rarity. Sending is limited by one cooldown shared by all cards and
 * timed from Player.sentCardsTimestamp. A send deducts the cards and calls the network. It pays a
 * per-rarity reward read from config, records achievement progress and analytics, saves, and
 * disables every send button until UpdateTime sees the cooldown has passed. Clicking a card puts a
 * highlighted copy in the selected-card container that links back to the original.
 */
using LocalizedString;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SendCardsController : MonoBehaviour
{
    /// <summary>
    /// Most cards of each rarity sent at once. With 25 Commons min(25,10) gives 10, and with 2
    /// Rares it gives 2. Legendary and Unique have a cap of 0, so they are never listed.
    /// </summary>
    private Dictionary<Rarity, int> MAX_CARDS_RARITY = new Dictionary<Rarity, int>
    {
         { Rarity.Common, 10 },
         { Rarity.Rare, 3 },
         { Rarity.Epic, 1 },
         { Rarity.Legendary, 0 },
         { Rarity.Unique, 0 }
    };

    private Text nameText;
    private Text timerText;
    private GameObject selectedCardContainer;
    private GameObject cardsPanel;
    private UnityEngine.Object cardItemPrefab;
    private GridLayoutGroup cardsLayout;
    private Transform content;

    /// <summary>
    /// Cooldown length, in the same units as GameContext.Time. It stays 1000 unless the config is
    /// initialized in Init.
    /// </summary>
    private int sendingCardsInterval = 1000;

    private int shownGreenChips;
    private string userId;

    private bool canSend;
    private int lastTime;

    /// <summary>
    /// Filled from config in Init; a rarity missing from the config gives no reward.
    /// </summary>
    private Dictionary<Rarity, Rewards> rewards = new Dictionary<Rarity, Rewards>();

    /// <summary>
    /// Init runs from both Awake and Setup; this flag makes it run once, so Setup can work even
    /// before Awake.
    /// </summary>
    private bool initialized;

    private struct Rewards
    {
        public int cash;
        public int xp;

        public Rewards(int cash, int xp)
        {
            this.cash = cash;
            this.xp = xp;
        }
    }

    private void Awake()
    {
        Init();
    }

    private void OnEnable()
    {
        for (int i = 0; i < selectedCardContainer.transform.childCount; i++)
            Destroy(selectedCardContainer.transform.GetChild(i).gameObject);

        for (int i = 0; i < cardsPanel.transform.childCount; i++)
            Destroy(cardsPanel.transform.GetChild(i).gameObject);

        // Destroy only takes effect at the end of the frame, so detaching empties cardsPanel at
        // once and the count below includes only the newly built cards.
        cardsPanel.transform.DetachChildren();

        PopulateCards();

        // Rows of four. 9 cards give 9/4+1 = 3 rows, and 8 cards give 3 rows as well because of
        // the +1.
        int containerCount = cardsPanel.transform.childCount / 4 + 1;

        // Height is the fixed 696 plus cell height and doubled spacing for each row, and never
        // less than the screen height.
        float height = Mathf.Max(696 + cardsLayout.cellSize.y * containerCount + cardsLayout.spacing.y * 2 * containerCount, Screen.currentResolution.height);
        content.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0f, height);
    }

    public void Setup(string userId)
    {
        Init();

        this.userId = userId;
        // The recipient's name is shown only if their state is already cached.
        if (Singleton<GameContext>.Instance.Network.playerStates.ContainsKey(userId))
        {
            var player = Singleton<GameContext>.Instance.Network.playerStates[userId];
            if (player != null)
            {
                nameText.text = "To: {0}".T("SEND_CARDS_TO",
                    player.GetField("name").str);
            }
        }
    }

    private void LateUpdate()
    {
        UpdateTime();
    }

    private void PopulateCards()
    {
        JSONObject player = null;
        if (Singleton<GameContext>.Instance.Network.playerStates.ContainsKey(userId))
        {
            player = Singleton<GameContext>.Instance.Network.playerStates[userId];
        }

        if (player == null ||
            !player.HasField("cards"))
        {
            return;
        }

        foreach (var pair in Singleton<GameContext>.Instance.Player.cards)
        {
            JSONObject cardData = player["cards"][pair.Key];
            // Cards are skipped if the player owns none, the recipient has no entry for that key,
            // or the recipient's entry is not unlocked.
            if (pair.Value.count <= 0 || cardData == null || !cardData["unlocked"].b)
                continue;

            int maxAvailableCards = GetMaxAvailableCards(pair.Value);
            if (maxAvailableCards == 0)
                continue;

            GameObject newCard = (GameObject)Instantiate(cardItemPrefab, cardsPanel.transform, false);
            newCard.transform.localScale = Vector3.one;

            CardInfo cardInfo = newCard.GetComponent<CardInfo>();
            cardInfo.SetCard(pair.Value, null, false,
                BasicCardInfo.UpdateTypes.Image | BasicCardInfo.UpdateTypes.Rarity | BasicCardInfo.UpdateTypes.Count);

            newCard.GetComponent<Button>().onClick.AddListener(OnCardClick);

            Transform sendButton = newCard.transform.Find("SendButton");
            sendButton.Find("Text").GetComponent<Text>().text = "Send {0}".T("SEND_CARDS_SEND", maxAvailableCards);
            // Buttons start in the current cooldown state; later changes come from
            // SetAllSendButtonsInteractible.
            sendButton.GetComponent<Button>().interactable = canSend;
        }
    }

    public void OnCardClick()
    {
        GameObject card = EventSystem.current.currentSelectedGameObject;

        // Clicking a copy that is not selected destroys the copy and carries on with its original,
        // which makes a fresh copy below.
        if (card.transform.parent.gameObject == selectedCardContainer && !card.GetComponent<Animator>().GetBool("IsSelected"))
        {
            card.SetActive(false);
            var unselectedCard = card.GetComponent<SelectedCardTrigger>().unselectedCard;
            Destroy(card);
            card = unselectedCard;
        }

        // Clearing every flag first means clicking a selected copy only deselects it, because its
        // parent is the container and no new copy is made.
        for (int i = 0; i < selectedCardContainer.transform.childCount; i++)
            selectedCardContainer.transform.GetChild(i).GetComponent<Animator>().SetBool("IsSelected", false);

        if (card.transform.parent.gameObject != selectedCardContainer)
        {
            // worldPositionStays true places the copy where the original is on screen.
            var latestSelectedCard = Instantiate(card, selectedCardContainer.transform, true);

            latestSelectedCard.transform.Find("PaperBackground").gameObject.SetActive(true);
            latestSelectedCard.transform.Find("DuctTape").gameObject.SetActive(true);

            latestSelectedCard.GetComponent<Button>().onClick.AddListener(OnCardClick);
            latestSelectedCard.GetComponent<Animator>().SetBool("IsSelected", true);
            latestSelectedCard.GetComponent<SelectedCardTrigger>().unselectedCard = card;
            latestSelectedCard.transform.FindDeepChild("SendButton").GetComponent<Button>().interactable = canSend;

            card.transform.Find("PaperBackground").gameObject.SetActive(false);
            card.transform.Find("DuctTape").gameObject.SetActive(false);
            card.transform.Find("DuctTape").gameObject.SetActive(false);
        }
    }

    public void OnSendCards()
    {
        GameObject btn = EventSystem.current.currentSelectedGameObject;
        if (btn == null)
            return;
        // The button's parent must hold the CardInfo. Copies of cards carry one too, so a send
        // from either place works.
        CardInfo cardInfo = btn.transform.parent.GetComponent<CardInfo>();
        if (cardInfo == null)
            return;

        // With 4 Rares, 3 are sent and 1 remains.
        int count = GetMaxAvailableCards(cardInfo.card);
        cardInfo.card.count -= count;

        Singleton<GameContext>.Instance.Network.gfNetwork.SendCards(cardInfo.card.id, count, userId);

        Rarity rarity = cardInfo.card.data.rarity;
        if (rewards.ContainsKey(rarity))
        {
            Rewards reward = rewards[rarity];
            Singleton<GameContext>.Instance.Player.AddCash(reward.cash);
            Singleton<GameContext>.Instance.Player.AddXp(reward.xp);
        }
        Singleton<ViceAchievements>.Instance.RecordProgress(ViceAchievements.Type.CardGift, new CountProgressValue(count));

        cardInfo.UpdateInfo();
        // The card is destroyed only when none are left; otherwise it stays with an updated count.
        if (cardInfo.card.count == 0)
            Destroy(cardInfo.gameObject);

        // Starts the cooldown that UpdateTime counts down.
        Singleton<GameContext>.Instance.Player.sentCardsTimestamp = Singleton<GameContext>.Instance.Time;
        canSend = false;
        SetAllSendButtonsInteractible(canSend);

        Singleton<GameContext>.Instance.GA.LogEvent(GAWrapper.EventCategory.Cards, "Sent", rarity.ToString(), count);

        Singleton<GameContext>.Instance.Player.SaveState();

        if (count == 1)
        {
            Singleton<GameContext>.Instance.ui.ShowMessage("Card sent!".T("MESSAGE_CARD_SENT"));
        }
        else
        {
            Singleton<GameContext>.Instance.ui.ShowMessage("Cards sent!".T("MESSAGE_CARDS_SENT"));
        }
    }

    private void UpdateTime()
    {
        int time = Singleton<GameContext>.Instance.Time;
        if (lastTime == time)
            return;

        // Remaining time is timestamp + interval − now. With a timestamp of 5000, an interval of
        // 1000 and a time of 5400, 600 is shown. At 6000 the result is 0 and sending opens again.
        int timeDiff = Singleton<GameContext>.Instance.Player.sentCardsTimestamp - time + sendingCardsInterval;
        if (timeDiff > 0)
        {
            timerText.text = SafeUtils.GetPrettyTime(timeDiff);
        }
        else
        {
            timerText.text = "Ready";
            canSend = true;
            SetAllSendButtonsInteractible(canSend);
        }
    }

    private void Init()
    {
        if (initialized) return;
        initialized = true;

        nameText = transform.FindDeepChild("InfoPanel/Name").GetComponent<Text>();
        timerText = transform.FindDeepChild("InfoPanel/TimerText").GetComponent<Text>();
        cardsPanel = transform.FindDeepChild("Cards").gameObject;
        selectedCardContainer = transform.FindDeepChild("SelectedCardContainer").gameObject;
        cardItemPrefab = GSResources.Load("Prefabs/UI/Godfather/SendCard");
        content = transform.FindDeepChild("Content");
        cardsLayout = cardsPanel.GetComponent<GridLayoutGroup>();

        if (Singleton<GameContext>.Instance.Config.isInitialized)
        {
            sendingCardsInterval = Singleton<GameContext>.Instance.Config.GetCustomInt("sending_cards_interval");
        }

        rewards.Clear();
        if (Singleton<GameContext>.Instance.Config.isInitialized)
        {
            string rewardsData = Singleton<GameContext>.Instance.Config.GetCustom("sending_cards_reward");
            if (!string.IsNullOrEmpty(rewardsData))
            {
                var json = JSONObject.Create(rewardsData);
                if (json != null)
                {
                    foreach (var rarity in Enum.GetNames(typeof(Rarity)))
                    {
                        // Each Rarity name is lowercased, for example Common becomes "common",
                        // then looked up with its "cash" and "xp" fields, and Enum.Parse maps it
                        // back to the enum value.
                        var key = rarity.ToLower();
                        if (json.HasField(key))
                        {
                            var reward = new Rewards((int)json[key]["cash"].n, (int)json[key]["xp"].n);
                            rewards.Add((Rarity)Enum.Parse(typeof(Rarity), rarity), reward);
                        }

                    }
                }
            }
        }
    }

    private int GetMaxAvailableCards(Card card)
    {
        // A rarity missing from MAX_CARDS_RARITY makes this lookup throw.
        return Mathf.Min(card.count, MAX_CARDS_RARITY[card.data.rarity]);
    }

    /// <summary>
    /// Covers both the listed cards and their copies in the selected container, so their buttons
    /// stay in step.
    /// </summary>
    private void SetAllSendButtonsInteractible(bool interactible)
    {
        foreach (Transform card in cardsPanel.transform)
            card.FindDeepChild("SendButton").GetComponent<Button>().interactable = interactible;

        foreach (Transform selectedCard in selectedCardContainer.transform)
            selectedCard.FindDeepChild("SendButton").GetComponent<Button>().interactable = interactible;
    }
}
