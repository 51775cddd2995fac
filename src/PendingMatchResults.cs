/// <summary>
/// Stores a match result and later shows it in the online game-over panel.
/// </summary>
public class PendingMatchResults
{
	private JSONObject matchData;

	public PendingMatchResults(JSONObject matchData)
	{
		this.matchData = matchData;
	}

	public void Execute()
	{
		GameOverPanel.Show(matchData, true, MatchController.MatchType.Online);
	}
}
