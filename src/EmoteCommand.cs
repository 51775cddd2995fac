/*
 * A network command that carries which emote a seat sent. CreateProtocol and CreateFromProtocol
 * convert it to and from the protobuf message with the same two fields. When its step runs,
 * Execute hands the seat and the emote to the match processor for display.
 */
using Google.Protobuf;

public class EmoteCommand : GameNetwork.Command
{
    public int emoteId;

    public static MessageParser<Viceprotocol.Commands.EmoteCommand> Parser
    {
        get { return Viceprotocol.Commands.EmoteCommand.Parser; }
    }

    public EmoteCommand(int playerId, int emoteId)
    {
        this.playerId = playerId;
        this.emoteId = emoteId;
    }

    public static EmoteCommand CreateFromProtocol(Viceprotocol.Commands.EmoteCommand protocol)
    {
        return new EmoteCommand(protocol.PlayerId, protocol.EmoteId);
    }

    public override Viceprotocol.Commands.Command Id
    {
        get { return Viceprotocol.Commands.Command.Emote; }
    }

    public override void Execute(MatchProcessor processor)
    {
        processor.ShowEmote(playerId, emoteId);
    }

    public override IMessage CreateProtocol()
    {
        return new Viceprotocol.Commands.EmoteCommand { PlayerId = playerId, EmoteId = emoteId };
    }
}
