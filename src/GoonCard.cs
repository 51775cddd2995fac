/*
 * Shows one goon in a grid card: name, cash, chips, level, avatar and gift marker when it holds a
 * goon, or an add-new placeholder when it holds none. The panel creates each card, hands itself
 * over with SetPanel and assigns a goon with SetGoon, which also gives the goon a back-reference
 * so the panel can reorder this card. UpdateGoon redraws from the goon's fields, and SetGoon does
 * not call it, so callers do. The avatar comes from a built-in sprite, a spritesheet entry or a
 * download run as a coroutine. A click collects chips, opens a profile popup or starts the add-new
 * selection.
 */
using DG.Tweening;
using Godfather;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GoonCard : MonoBehaviour {
    /// <summary>
    /// Null marks an empty slot, which shows the AddNew child instead of UserPanel.
    /// </summary>
    private GoonsPanel.Goon goon;
    private Transform userPanel;
    private Transform addNew;
    private Text chips;
    private Text cash;
    private Text nameText;
    private Text level;
    private Image avatar;
    private Image panelImage;
    private GameObject gift;
    /// <summary>
    /// Set by SetPanel; UpdateGoon reads its colour for the local user's own goon, and OnAddNew
    /// asks it to open the selection layout.
    /// </summary>
    private GoonsPanel panel;

    #region MonoBehaviour INTERFACE
    private void Awake()
    {
        this.userPanel = this.transform.FindDeepChild("UserPanel");
        this.addNew = this.transform.FindDeepChild("AddNew");

        this.cash = this.userPanel.FindDeepChild("CashText").GetComponent<Text>();
        this.chips = this.userPanel.FindDeepChild("ChipText").GetComponent<Text>();
        this.nameText = this.userPanel.FindDeepChild("NameText").GetComponent<Text>();
        this.level = this.userPanel.FindDeepChild("LevelText").GetComponent<Text>();
        this.gift = this.userPanel.FindDeepChild("Gift").gameObject;
        // Transform.Find without a path searches only direct children, so UserImage and Panel must
        // sit directly under UserPanel.
        this.avatar = this.userPanel.Find("UserImage").GetComponent<Image>();
        this.panelImage = this.userPanel.Find("Panel").GetComponent<Image>();

        // Draws whatever goon is set at this point; a goon assigned later needs another UpdateGoon
        // call.
        this.UpdateGoon();
    }
    #endregion MonoBehaviour INTERFACE

    public void SetGoon(GoonsPanel.Goon goon)
    {
        // The back-reference lets the goon move this card's sibling index when the panel sorts.
        this.goon = goon;
        if (goon != null) goon.SetCardRef(this);
    }

    public void SetPanel(GoonsPanel panel)
    {
        this.panel = panel;
    }

    public GoonsPanel.Goon GetGoon()
    {
        return this.goon;
    }

    /// <summary>
    /// With no goon and showEmpty true the card stays active showing only AddNew; with no goon and
    /// showEmpty false the whole card is hidden.
    /// </summary>
    public void UpdateGoon(bool showEmpty = true)
    {
        this.gameObject.SetActive(goon != null || showEmpty);
        this.userPanel.gameObject.SetActive(goon != null);
        this.addNew.gameObject.SetActive(goon == null);
        if (goon != null) {
            this.nameText.text = goon.name;
            this.cash.text = goon.cash.ToString();
            this.chips.text = goon.chips.ToString();
            this.level.text = goon.level.ToString();

            if (string.IsNullOrEmpty(goon.avatarUrl)){
                this.avatar.sprite = new Spritesheet(Spritesheet.Name.Godfather).GetSprite("avatar_player");
            } else {
                // For a local texture, avatarUrl is used as a sprite name in the Cards sheet;
                // otherwise the image is downloaded and the previous sprite stays until it
                // arrives.
                if (goon.isAvatarLocalTexture)
                    this.avatar.sprite = new Spritesheet(Spritesheet.Name.Cards).GetSprite(goon.avatarUrl);
                else
                    StartCoroutine(LoadAvatar(goon.avatarUrl));
            }

            // The local user's own goon gets the panel's highlight colour; all others are reset to
            // white, since cards are reused for different goons.
            if (goon.id == GameContext.Instance.Network.GetCredentials().userid) {
                this.panelImage.color = panel.myGoonColor;
            } else {
                this.panelImage.color = UnityEngine.Color.white;
            }
            this.gift.SetActive(goon.gift);
        }
    }
	
    public void OnAddNew()
    {
        panel.ShowSelection(this);
    }

	public void OnClick()
    {
        if (goon != null) {
            // check if player has claimable chips from this goon
            var hadChipsToCollect = GameContext.Instance.Player.gf.CheckUnclaimedChipsTaxFromPlayer(goon.id);
            // Collecting chips uses up the click; a profile opens only when there was nothing to
            // collect.
            if(!hadChipsToCollect)
            {
                if (GameContext.Instance.Player.gf.fakeGoonController.IsFakeGoon(goon.id))
                {
                    GameContext.Instance.Player.gf.fakeGoonController.ShowFakeProfile(goon.id);
                }
                else
                {
                    // show profile popup
                    if (goon.id == GameContext.Instance.Network.GetCredentials().userid) {
                        // For the local user's own goon the popup gets an empty user id and a null
                        // profile instead of a network request.
                        PopupController.main.GetFirstPopup(PopupType.Profile).GetComponent<PlayerProfile>().SetUserId(string.Empty).SetProfile(null);
                        PopupController.main.Show(PopupType.Profile);
                    } else {
                        // The id is copied so the callback looks up the player that was requested,
                        // even if this card is given another goon before the reply.
                        var id = goon.id;
                        PlayerProfile profile = PopupController.main.GetFirstPopup(PopupType.Profile).GetComponent<PlayerProfile>().SetUserId(id);
                        GameContext.Instance.Network.RequestPlayerState(id, () => {
                            profile.SetProfile(GameContext.Instance.Network.playerStates[id]);
                        });
                        // The popup opens at once; its profile is filled in only when
                        // RequestPlayerState's callback runs.
                        PopupController.main.Show(PopupType.Profile);
                    }
                }
            }
        } else {
            OnAddNew();
        }
    }


    private IEnumerator LoadAvatar(string url)
    {
        if (!string.IsNullOrEmpty(url))
        {
            var www = new WWW(url);
            yield return www;
            // On a failed download, or when the card has since been given another goon, the current
            // sprite stays as it was.
            if (string.IsNullOrEmpty(www.error) && goon != null && goon.avatarUrl == url)
            {
                var texture = www.texture;
                // The rect spans the whole texture and the pivot (0.5, 0.5) centres the sprite.
                avatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one / 2);
            }
            www.Dispose();
        }
    }
}
