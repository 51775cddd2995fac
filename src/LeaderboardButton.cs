/*
 * Button that opens the leaderboards popup for its configured game type and turns off its glow
 * once it is clicked while shining.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardButton : MonoBehaviour 
{
	public MatchController.GameType type = MatchController.GameType.Versus;
	public bool isShining;
	private Button btn;
	
	private void Start ()
	{
        SetLeaderboardType();
	}

    /// <summary>
    /// The click listener reads this field when clicked, so a change applies without registering
    /// the listener again.
    /// </summary>
    public void UpdateType(MatchController.GameType type)
    {
        this.type = type;
    }

    public void SetLeaderboardType()
    {
        btn = gameObject.GetComponent<Button>();

        btn.onClick.AddListener(() =>
        {
            // The type is set before Show, so the popup has it when it opens.
            PopupController.main.GetFirstPopup(PopupType.Leaderboards).GetComponent<LeaderboardsPopup>().type = type;
            PopupController.main.Show(PopupType.Leaderboards);
            if (isShining)
            {
                transform.FindDeepChild("Glow").gameObject.SetActive(false);
                // Clears the player's flag along with the Glow object, so the shine state is kept
                // on the player as well.
                Singleton<GameContext>.Instance.Player.isLeaderboardsShining = false;
            }
        });
    }

	public void StartShining()
	{
		isShining = true;
        transform.FindDeepChild("Glow").gameObject.SetActive(true);
	}	
}
