// A tab of the squad and goon leaderboards that selects its filter.
public class SquadLeaderboardSwitcherElement : SwitcherElement
{
    public SquadLeaderboardPopup.Filter filter;

    public delegate void OnFilterSelected(SquadLeaderboardPopup.Filter filter);

    public event OnFilterSelected onFilterSelected;

    public override void OnClick()
    {
        base.OnClick();
        if (onFilterSelected != null)
        {
            onFilterSelected(filter);
        }
    }
}
