/*
 * Base for tutorial scenes that sit over the main menu. It provides a hold-to-skip gesture,
 * toggles menu scrolling, paints and removes a fake godfather, and offers Cleanup as a hook for
 * subclasses to detach their listeners before the tutorial scene unloads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public abstract class FtueUIController : FtueController
{
    float skipButtonHoldTime;
    bool isHoldingSkipButton = false;

    /// <summary>
    /// Records when the skip button was pressed, and SkipFtue, called on release, measures the
    /// hold.
    /// </summary>
    public void OnSkipButton()
    {
        this.isHoldingSkipButton = true;
        this.skipButtonHoldTime = Time.realtimeSinceStartup;
    }

    public void SkipFtue()
    {
        // Uses unscaled real time. Pressed at 10.0 and released at 15.2 skips, but released at
        // 15.0 does not, because the test is strictly greater than 5 seconds.
        if (this.isHoldingSkipButton && (Time.realtimeSinceStartup-this.skipButtonHoldTime) > 5.0f)
        {
            this.SkipFtueNow();
        }
        // Reset either way, so a release without a prior press never skips.
        this.isHoldingSkipButton = false;
    }

    public void SkipFtueNow()
    {
        // The Slots tutorial registers notifications when it ends normally, and this covers
        // players who skip before that.
        if (!Singleton<FtueFlow>.Instance.IsCompleted(FtueFlow.FtuePart.Slots))
        {
            Singleton<NotificationCenter>.Instance.RegisterForNotifications();
        }


        Singleton<FtueFlow>.Instance.CompletePart(FtueFlow.FtuePart.Finished);
        this.SetScrollEnabled(true);

        GameObject canvasObj = GameObject.Find("Canvas");

        canvasObj.transform.FindDeepChild("CrewBG/Crew").GetComponent<ScrollRectEx>().isDragEnabled = true;
        canvasObj.transform.FindDeepChild("GodfatherBG/Godfather/Content/Godfather").GetComponent<ScrollRectEx>().isDragEnabled = true;

        Transform playerProfilePopup = canvasObj.transform.FindDeepChild("Popups/PlayerProfilePopup");
        ScrollRect scrollRect = playerProfilePopup.FindDeepChild("ScrollView").GetComponent<ScrollRect>();

        scrollRect.enabled = true;

        // Runs before the scene unloads so subclasses can remove listeners while their objects
        // still exist.
        this.Cleanup();

        //hotfix for shifting on MainMenu because ftue is no longer active scene
        GameContext.Instance.Player.currentCity = 1;
        GameContext.Instance.ui.RefreshMap();
        SceneManager.UnloadSceneAsync(this.gameObject.scene);
    }

    protected void SetScrollEnabled(bool isEnabled)
    {
        GameObject mainMenu = GameObject.Find("MainMenu/ScrollView");
        mainMenu.GetComponent<ScrollRectEx>().isDragEnabled = isEnabled;
        // Both components are switched, so neither free dragging nor snap paging responds while
        // disabled.
        mainMenu.GetComponent<ScrollSnap>().isDragEnabled = isEnabled;
    }

    protected void AddFakeGodfather()
    {
        // FtueIntro subscribes this to godfatherUI.onRefresh, so it repaints the frame with fixed
        // values after each refresh.
        if (GameContext.Instance.ui.godfatherUI.currentTab != GodfatherUI.GFTabs.GfSquad) return; // Don't do anything if we're not on the godfather screen

        Transform godfatherFrame = GameObject.Find("Canvas").transform.FindDeepChild("GodfatherFrame");

        godfatherFrame.Find("AddGodfatherImage").gameObject.SetActive(false);
        godfatherFrame.Find("Image").GetComponent<Image>().sprite = new Spritesheet(Spritesheet.Name.Godfather).GetSprite("avatar_godfather");
        godfatherFrame.FindDeepChild("RepText").GetComponent<Text>().text = "50";
        godfatherFrame.FindDeepChild("NameText").GetComponent<Text>().text = "Nick";
        godfatherFrame.FindDeepChild("LevelText").GetComponent<Text>().text = "2";
    }

    protected void RemoveFakeGodfather()
    {
        Transform godfatherFrame = GameObject.Find("Canvas").transform.FindDeepChild("GodfatherFrame");

        godfatherFrame.Find("Image").GetComponent<Image>().sprite = new Spritesheet(Spritesheet.Name.Godfather).GetSprite("avatar_player");

        GameContext.Instance.ui.godfatherUI.Refresh();
    }

    protected virtual void Cleanup()
    {
    }
}
