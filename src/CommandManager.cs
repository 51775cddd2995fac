/*
 * Commands are grouped by simulation step. A step that exists with no commands is different from
 * one not yet received, and HasSteps tells the two apart. A reconnect rebuilds the history from
 * server data, and GetCommands returns copies so callers can iterate while others add.
 */
using System.Collections.Generic;
using Viceprotocol.Commands;

// Commands by lockstep step. The UDP receive thread fills it while the main thread steps, so every access locks.
public class CommandManager
{
    public CommandCollection collection = new CommandCollection();

    public bool HasSteps(long step)
    {
        return collection.HasStep(step);
    }

    public List<GameNetwork.Command> GetCommands(long step)
    {
        return collection.GetCommands(step);
    }

    // Fills every step up to the server's current one: the given steps with their commands, the others empty.
    public void InitCommandsFromReconnectData(ReconnectCommand data, int step)
    {
        foreach (var s in data.Steps)
        {
            // Steps already held locally are kept, so a reconnect never duplicates their commands.
            if (collection.HasStep(s.Step))
                continue;

            collection.CreateStep(s.Step);
            foreach (var pack in s.Pack)
            {
                // Only UseCard and Emote packs are rebuilt; packs of any other command kind are
                // skipped.
                if (pack.Command == Command.UseCard)
                    collection.AddCommand(s.Step, global::UseCardCommand.CreateFromProtocol(global::UseCardCommand.Parser.ParseFrom(pack.Msg)));
                else if (pack.Command == Command.Emote)
                    collection.AddCommand(s.Step, global::EmoteCommand.CreateFromProtocol(global::EmoteCommand.Parser.ParseFrom(pack.Msg)));
            }
        }

        // Afterwards every step from 1 up to the server's step exists, even if it is empty;
        // CreateStep leaves existing steps untouched.
        for (int i = 1; i <= step; i++)
            collection.CreateStep(i);
    }

    public class CommandCollection
    {
        private readonly Dictionary<long, List<GameNetwork.Command>> steps = new Dictionary<long, List<GameNetwork.Command>>();
        /// <summary>
        /// The highest step ever created; it only grows.
        /// </summary>
        private long lastStep;

        public long LastStep
        {
            get { lock (steps) return lastStep; }
        }

        public void CreateStep(long step)
        {
            lock (steps)
            {
                if (!steps.ContainsKey(step))
                    steps[step] = new List<GameNetwork.Command>();
                if (step > lastStep)
                    lastStep = step;
            }
        }

        public void AddCommand(long step, GameNetwork.Command command)
        {
            lock (steps)
            {
                // CreateStep takes the same lock again, which C# allows on the same thread.
                CreateStep(step);
                steps[step].Add(command);
            }
        }

        public bool HasStep(long step)
        {
            lock (steps) return steps.ContainsKey(step);
        }

        public List<GameNetwork.Command> GetCommands(long step)
        {
            lock (steps)
            {
                List<GameNetwork.Command> list;
                // Returns a copy, or an empty list for an unknown step. An empty result can't show
                // which case it was, so use HasStep to check.
                return steps.TryGetValue(step, out list) ? new List<GameNetwork.Command>(list) : new List<GameNetwork.Command>();
            }
        }
    }
}
