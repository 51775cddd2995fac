/*
 * Keeps the lockstep simulation's objects and per-player command processors in sorted dictionaries
 * keyed by id, so steps and checksums always visit them in ascending key order. CreateObject hands
 * out increasing ids, ProcessCommand routes a player's command to that player's processor, and
 * Simulate advances processors, then objects, then drops the removed objects. EnableVisuals only
 * stores a flag that VisualsEnabled reports.
 */
using System;
using System.Collections.Generic;

public class Simulator
{
    public bool Started;
    public Action<SortedDictionary<int, SimObject>> onLastCheck;

    private readonly SortedDictionary<int, SimObject> objects = new SortedDictionary<int, SimObject>();
    private readonly SortedDictionary<int, CommandProcessor> processors = new SortedDictionary<int, CommandProcessor>();
    /// <summary>
    /// Pre-incremented in CreateObject, so the first id is 1 and ids are not reused within one
    /// Simulator.
    /// </summary>
    private int nextId;
    private bool visualsEnabled = true;

    public IEnumerable<SimObject> Objects
    {
        get { return objects.Values; }
    }

    public int CreateObject(SimObject simObject)
    {
        int id = ++nextId;
        simObject.Register(this, id);
        objects[id] = simObject;
        return id;
    }

    public void AddCommandProcessor(int playerId, CommandProcessor processor)
    {
        processors[playerId] = processor;
    }

    public void ProcessCommand(GameNetwork.Command command)
    {
        CommandProcessor processor;
        // A command whose playerId has no registered processor is dropped without notice.
        if (processors.TryGetValue(command.playerId, out processor))
            processor.ProcessCommand(command);
    }

    // One step: the processors, then every object in id order (objects made during the step start on the next), then the last check.
    public void Simulate(long delta)
    {
        foreach (var processor in processors.Values)
            processor.Simulate(delta);

        // Iterating a copy lets an object's Simulate call CreateObject without breaking the
        // enumeration of the sorted dictionary.
        var current = new List<SimObject>(objects.Values);
        foreach (var o in current)
        {
            // An object removed earlier in this step by another object is skipped.
            if (!o.removed)
                o.Simulate(delta);
        }

        // Removed objects stay in the dictionary until every object has run, so ids found during
        // the step still resolve.
        foreach (var o in new List<SimObject>(objects.Values))
        {
            if (o.removed)
                objects.Remove(o.id);
        }

        // The callback receives the live dictionary after the purge.
        if (onLastCheck != null)
            onLastCheck(objects);
    }

    public bool VisualsEnabled()
    {
        return visualsEnabled;
    }

    public void EnableVisuals(bool enabled)
    {
        visualsEnabled = enabled;
    }

    public long CalculatePositionsChecksum()
    {
        long sum = 0;
        // Order-dependent fold, e.g. checksums 5 then 7 give (0*31+5)*31+7 = 162.
        foreach (var o in objects.Values)
            sum = unchecked(sum * 31 + o.GetChecksum());
        return sum;
    }
}
