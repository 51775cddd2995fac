/*
 * Builds the tiers from a JSON config, passes every progress value to each tier, and saves and
 * restores only the per-tier counts, recomputing skulls after each change. LoadConfig must run
 * first, because RecordProgress, Serialize and Deserialize all walk the tiers array it creates.
 */
using System.Collections.Generic;

// One achievement of Data/achievements: its tiers each have a target, a reward and their own
// progress ("count" adds up, "streak" restarts on a 0, "highest" keeps the best value). skulls is
// the number of tiers completed in a row from the first.
public class Achievement
{
    public class Tier
    {
        public int chips;
        public int experience;
        public CountProgress progress;
    }

    private string id;
    public string name;
    public int skulls;
    public Tier[] tiers;

    public void LoadConfig(JSONObject json)
    {
        id = json["id"].str;
        name = json["name"].str;
        string kind = json["progress"].str;

        List<JSONObject> list = json["tiers"].list;
        tiers = new Tier[list.Count];
        for (int i = 0; i < list.Count; ++i)
        {
            Tier tier = new Tier();
            tier.chips = (int)list[i]["chips"].n;
            tier.experience = (int)list[i]["experience"].n;
            int target = (int)list[i]["target"].n;
            // Any progress string other than "streak" or "highest" falls back to plain counting.
            if (kind == "streak")
                tier.progress = new StreakProgress(target);
            else if (kind == "highest")
                tier.progress = new HighestProgress(target);
            else
                tier.progress = new CountProgress(target);
            tiers[i] = tier;
        }
        skulls = 0;
    }

    public string GetAchievementId(int tier)
    {
        // For id "wins" and tier 2 this gives "wins_2".
        return id + "_" + tier;
    }

    public void RecordProgress(IAchievementProgressValue value)
    {
        foreach (Tier tier in tiers)
            tier.progress.RecordProgress(value);
        // Skulls are recounted from scratch, so they stay equal to the run of completed tiers at
        // the front.
        UpdateSkulls();
    }

    public JSONObject Serialize()
    {
        JSONObject counts = new JSONObject(JSONObject.Type.ARRAY);
        foreach (Tier tier in tiers)
            counts.Add(tier.progress.count);

        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        json.AddField("progress", counts);
        return json;
    }

    public void Deserialize(JSONObject json)
    {
        JSONObject counts = json["progress"];
        // Counts are restored by position. Extra saved entries or extra tiers are skipped, so
        // tiers past the end of the save keep whatever count they already had.
        for (int i = 0; counts != null && i < tiers.Length && i < counts.Count; ++i)
            tiers[i].progress.count = (int)counts.list[i].n;
        UpdateSkulls();
    }

    private void UpdateSkulls()
    {
        skulls = 0;
        // This stops at the first unfinished tier: with tiers done, not done, done, skulls is 1.
        while (skulls < tiers.Length && tiers[skulls].progress.IsCompleted())
            skulls++;
    }
}
