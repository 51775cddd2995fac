/*
 * The confirm and cancel buttons are wired in Awake. Confirm cleans up the match network for
 * online games, shows the loading screen, loads the menu scene, starts FtueFlow and destroys the
 * popup, while cancel only destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReturnToMainMenuPopup : MonoBehaviour
{
    GameObject loadingScreen;

    void Awake()
    {
        // The loading screen is cached here so OnClick can show it before the scene load starts.
        loadingScreen = Singleton<GameContext>.Instance.GameLoader.loadingGameScreen;

        Button confirmButton = transform.FindDeepChild("ConfirmButton").GetComponent<Button>();
        if (confirmButton)
        {
            confirmButton.onClick.AddListener(() => OnClick());
        }

        Button cancelButton = transform.FindDeepChild("CancelButton").GetComponent<Button>();
        if (cancelButton)
        {
            cancelButton.onClick.AddListener(() => OnCancel());
        }
    }

    public void OnClick()
    {
        // if it's an online game, cleanup the online stuff
		if (Singleton<GameContext>.Instance.matchType == MatchController.MatchType.Online)
		{
			Singleton<GameContext>.Instance.mc.matchNetwork.Cleanup();
		}

		loadingScreen.SetActive(true);
        GoonSquadSceneManager.active.LoadScene("menu", false);
		Singleton<FtueFlow>.Instance.Start();
		Destroy(gameObject);
    }

    void OnCancel()
    {
        Destroy(gameObject);
    }
}
