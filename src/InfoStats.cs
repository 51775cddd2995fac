/*
 * Keeps safe counts per safe type for opened and bought safes, plus one plain counter, and
 * round-trips them through JSON. Serialize writes each dictionary as an object keyed by the enum
 * name. Deserialize clears the dictionaries and refills them from those objects.
 */
using System;
using System.Collections.Generic;

// Counters kept in the player's state for the game's statistics.
public class InfoStats
{
    public Dictionary<Safe.Type, int> numSafesOpened = new Dictionary<Safe.Type, int>();
    public Dictionary<Safe.Type, int> numSafesBought = new Dictionary<Safe.Type, int>();
    public int num5SlotSpentChips;

    public JSONObject Serialize()
    {
        JSONObject data = new JSONObject();
        data.AddField("numSafesOpened", SerializeCounts(numSafesOpened));
        data.AddField("numSafesBought", SerializeCounts(numSafesBought));
        data.AddField("num5SlotSpentChips", num5SlotSpentChips);
        return data;
    }

    public void Deserialize(JSONObject data)
    {
        // With null data, every counter keeps its current value.
        if (data == null)
            return;

        DeserializeCounts(data["numSafesOpened"], numSafesOpened);
        DeserializeCounts(data["numSafesBought"], numSafesBought);
        data.GetField(ref num5SlotSpentChips, "num5SlotSpentChips");
    }

    private static JSONObject SerializeCounts(Dictionary<Safe.Type, int> counts)
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        foreach (KeyValuePair<Safe.Type, int> kv in counts)
            json.AddField(kv.Key.ToString(), kv.Value);
        return json;
    }

    private static void DeserializeCounts(JSONObject json, Dictionary<Safe.Type, int> counts)
    {
        // Cleared first so counts from an earlier state do not survive; a missing section leaves
        // the dictionary empty.
        counts.Clear();
        if (json == null)
            return;

        for (int i = 0; i < json.keys.Count; ++i)
            counts[(Safe.Type)Enum.Parse(typeof(Safe.Type), json.keys[i])] = (int)json.list[i].n;
    }
}
