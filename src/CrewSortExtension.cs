using LocalizedString;

// The crew screen's sort button text for each sort order.
public static class CrewSortExtension
{
    public static string GetSortByText(this CrewPanel.Sort sort)
    {
        switch (sort)
        {
            case CrewPanel.Sort.Rarity:
                return "Sort by rarity".T("CREW_SORT_BY_RARITY");
            case CrewPanel.Sort.Cost:
                return "Sort by cost".T("CREW_SORT_BY_COST");
            default:
                return "Sort by name".T("CREW_SORT_BY_NAME");
        }
    }
}
