/*
 * Abstract processor that receives commands one at a time and advances its state by a delta.
 */
using System;

[Serializable]
public abstract class CommandProcessor
{
    public abstract void ProcessCommand(GameNetwork.Command command);

    public abstract void Simulate(long delta);
}
