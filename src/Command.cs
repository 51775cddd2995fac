/*
 * Base of a lockstep command: its protocol id, how it executes on a MatchProcessor, and its
 * protobuf message.
 */
using Google.Protobuf;

namespace GameNetwork
{
    public abstract class Command
    {
        public int playerId;

        public abstract Viceprotocol.Commands.Command Id { get; }

        public abstract void Execute(MatchProcessor processor);

        public abstract IMessage CreateProtocol();
    }
}
