/*
 * Manages the goons panel with two tabs: a grid of 16 goon cards and a list of stat rows. The
 * goons list is filled with ClearGoons and AddGoon, then UpdateGoons copies it into the fixed
 * cards by sibling order and rebuilds every stat row. Awake creates the cards once, while stat
 * rows are destroyed and re-created on each UpdateGoons. OnSort steps to the next sort key,
 * reorders the list and moves each goon's card and row through their back-references before the
 * grid layouts redraw. An empty card opens the selection layout through ShowSelection, and a tab
 * switch or a sort closes it.
 */
using Godfather;
using LocalizedString;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class GoonsPanel : MonoBehaviour {
    /// <summary>
    /// Number of card slots; goons past this count get a stat row but no card.
    /// </summary>
    private static readonly int GOON_COUNT = 16;

    public GameObject goonPrefab;
    public GameObject statPrefab;
    /// <summary>
    /// Tint for the card of the local user's own goon.
    /// </summary>
    public Color myGoonColor;

    private GameObject selectionLayout;
    private GoonCard selectedCard;

    private Transform goonGrid;
    private Transform statsGrid;
    private Transform statsTransform;
    private Transform goonsTransform;
    private Text sortByText;

    /// <summary>
    /// Holds the display order; OnSort replaces it with a newly sorted list.
    /// </summary>
    private List<Goon> goons = new List<Goon>();
    /// <summary>
    /// Kept in creation order; sorting changes only the cards' sibling order, not this list.
    /// </summary>
    private List<GoonCard> myGoons = new List<GoonCard>();
    private List<GoonStat> myStats = new List<GoonStat>();

    /// <summary>
    /// Starts at Count, so the first OnSort falls through to the default case and sorts by name.
    /// </summary>
    private Sort sortBy = Sort.Count;

    /// <summary>
    /// Player data for one goon, plus references to the card and stat row showing it so they can be
    /// reordered together.
    /// </summary>
    public class Goon {
        private GoonCard card;
        private GoonStat stat;
        public string id;
        public string name;
        public string avatarUrl;
        public string timestamp;
        public int rep;
        public int cash;
        public int chips;
        public int level;
        public bool gift;
        public bool isAvatarLocalTexture;

        /// <summary>
        /// isAvatarLocalTexture is set by neither the constructor nor Update, so it stays false
        /// unless assigned directly.
        /// </summary>
        public Goon(string id, int level, string name, string avatarUrl, int rep, int cash, int chips, bool gift, string timestamp = "") {
            Update(id, level, name, avatarUrl, rep, cash, chips, gift, timestamp);
        }

        public void Update(string id, int level, string name, string avatarUrl, int rep, int cash, int chips, bool gift, string timestamp = "") {
            this.level = level;
            this.id = id;
            this.name = name;
            this.avatarUrl = avatarUrl;
            this.rep = rep;
            this.cash = cash;
            this.chips = chips;
            this.gift = gift;
            this.timestamp = timestamp;
        }

        public void SetCardRef(GoonCard card)
        {
            this.card = card;
        }

        public void SetStatRef(GoonStat stat)
        {
            this.stat = stat;
        }

        /// <summary>
        /// Puts the card and the row at the same index in their grids; either may be null, for
        /// example past the 16 card slots.
        /// </summary>
        public void Reposition(int i)
        {
            if (card != null) card.transform.SetSiblingIndex(i);
            if (stat != null) stat.transform.SetSiblingIndex(i);
        }
    }

    public enum GoonTabs
    {
        Goons,
        Stats
    }

    public enum Sort
    {
        Name,
        Cash,
        Chips,
        Reputation,
        Count
    }

    #region MonoBehaviour INTERFACE

    // Use this for initialization
    private void Awake() {
        goonsTransform = this.transform.FindDeepChild("GoonsGridPanel");
        statsTransform = this.transform.FindDeepChild("StatsGridPanel");

        goonGrid = goonsTransform.FindDeepChild("GoonsGrid");
        statsGrid = statsTransform.FindDeepChild("StatsGrid");

        sortByText = this.transform.FindDeepChild("SortBtn/SortType").GetComponent<Text>();

        selectionLayout = this.transform.FindDeepChild("GoonSelectionLayout").gameObject;
        selectionLayout.GetComponent<GoonSelectionLayout>().SetPanel(this);
        // Shows the goons tab and hides the selection layout.
        OnSwitchTab(GoonTabs.Goons);

        // Cards are created from whatever goons holds at this point; slots without a goon show
        // add-new.
        AddGoons();
    }

    private void OnEnable()
    {
        // Each handler added here is removed in OnDisable, so enable cycles don't pile up
        // duplicate subscriptions.
        foreach (var btn in this.transform.FindDeepChild("Buttons").GetComponentsInChildren<GFSwitcherElement>())
        {
            btn.onTabSelected += OnSwitchTab;
        }
    }

    private void OnDisable()
    {
        foreach (var btn in this.transform.FindDeepChild("Buttons").GetComponentsInChildren<GFSwitcherElement>())
        {
            btn.onTabSelected -= OnSwitchTab;
        }
    }
    #endregion MonoBehaviour INTERFACE

    public void OnSwitchTab(GoonTabs tab) {
        goonsTransform.gameObject.SetActive(tab == GoonTabs.Goons);
        statsTransform.gameObject.SetActive(tab == GoonTabs.Stats);

        Deselect();
    }

    public void UpdateGoons(bool showEmpty = true) {
        for (var i = 0; i < myGoons.Count; i++) {
            // Slots past the end of goons get null, so they show the add-new placeholder or hide,
            // depending on showEmpty. Cards are filled in sibling order, which a sort may have
            // changed, so the grid follows the goons list as the stat rows do.
            GoonCard card = goonGrid.GetChild(i).GetComponent<GoonCard>();
            card.SetGoon(goons.Count <= i ? null : goons[i]);
            card.UpdateGoon(showEmpty);
        }
        // The stat rows are rebuilt from the full goons list, not only the 16 shown in cards.
        AddStats();
    }

    public GoonCard GetGoonCard(string id)
    {
        // Returns null when no card holds a goon with this id.
        return myGoons.Find((g) => { return g.GetGoon() != null && g.GetGoon().id == id; });
    }

    public void ClearGoons()
    {
        goons.Clear();
    }

    public void AddGoon(Goon goon) {
        goons.Add(goon);
    }

    /// <summary>
    /// Each call moves to the next key: Name, Cash, Chips, Reputation, then back to Name. For
    /// example, from Name it sorts by cash, highest first. LINQ ordering is stable, so tied goons
    /// keep their previous order.
    /// </summary>
    public void OnSort(bool animate = true) {
        switch (sortBy) {
            case Sort.Name:
                sortBy = Sort.Cash;
                sortByText.text = "CASH".T("GOON_SORT_BY_SHORT_CASH");
                goons = goons.OrderByDescending((o) => { return o.cash; }).ToList();
                break;
            case Sort.Cash:
                sortBy = Sort.Chips;
                sortByText.text = "CHIPS".T("GOON_SORT_BY_SHORT_CHIPS");
                goons = goons.OrderByDescending((o) => { return o.chips; }).ToList();
                break;
            case Sort.Chips:
                sortBy = Sort.Reputation;
                sortByText.text = "REP".T("GOON_SORT_BY_SHORT_REP");
                goons = goons.OrderByDescending((o) => { return o.rep; }).ToList();
                break;
    		default:
                sortBy = Sort.Name;
                sortByText.text = "NAME".T("GOON_SORT_BY_SHORT_NAME");
                goons = goons.OrderBy((o) => { return o.name; }).ToList();
                break;
        }

        Rearrange(animate);
    }

    /// <summary>
    /// Creates a new set of 16 cards on every call; Awake calls it once.
    /// </summary>
    public void AddGoons() {
        for (var i = 0; i < GOON_COUNT; i++) {
            var goon = goons.Count <= i ? null : goons[i];

            GoonCard card = Instantiate(goonPrefab, goonGrid, false).GetComponent<GoonCard>();
            card.SetGoon(goon);
            card.SetPanel(this);

            myGoons.Add(card);
        }

        goonGrid.GetComponent<LooseGridLayout>().dirty = true;
    }

    public void AddStats() {
        // Destroy is deferred, so the old rows stay children of statsGrid until the end of the
        // frame.
        foreach (Transform child in statsGrid) {
            Destroy(child.gameObject);
        }
        myStats.Clear();
        foreach (Goon goon in goons) {
            GoonStat stat = Instantiate(statPrefab, statsGrid, false).GetComponent<GoonStat>();
            stat.SetGoon(goon);
            
            myStats.Add(stat);
            stat.UpdateGoon();
        }
        statsGrid.GetComponent<LooseGridLayout>().dirty = true;
    }

    /// <summary>
    /// Goon i gets sibling index i in both grids, then the layouts redraw; the selection closes
    /// because the selected card may have moved.
    /// </summary>
    private void Rearrange(bool animate = true) {
        for (var i = 0; i < goons.Count; i++) {
            goons[i].Reposition(i);
        }
        goonGrid.GetComponent<LooseGridLayout>().UpdateChildren(animate);
        statsGrid.GetComponent<LooseGridLayout>().UpdateChildren(animate);
        Deselect();
    }

    /// <summary>
    /// Creates 16 empty cards and one stat row per card, laying out both grids immediately.
    /// </summary>
    private void AddRandomGoons() {
        for (var i = 0; i < GOON_COUNT; i++) {
            myGoons.Add(Instantiate(goonPrefab, goonGrid, false).GetComponent<GoonCard>());
        }
        goonGrid.GetComponent<LooseGridLayout>().UpdateChildren(false);

        foreach (GoonCard card in myGoons) {
            myStats.Add(Instantiate(statPrefab, statsGrid, false).GetComponent<GoonStat>());
        }
        statsGrid.GetComponent<LooseGridLayout>().UpdateChildren(false);
    }

    public void ShowSelection(GoonCard card) {
        // Clicking the same card again while its selection is open does nothing.
        if (selectionLayout == null || (selectedCard == card && selectionLayout.activeSelf)) {
            return;
        }

        Deselect();

        selectedCard = card;
        // Tells the layout which card a chosen goon should fill.
        selectionLayout.GetComponent<GoonSelectionLayout>().card = card;
        selectionLayout.SetActive(true);
    }

    public void Deselect() {
        selectionLayout.SetActive(false);
        selectedCard = null;
    }
}
