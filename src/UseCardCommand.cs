/*
 * A player's play of the card in hand slot handId at a map position, as a lockstep command:
 * CreateFromProtocol builds it from a received message, CreateProtocol builds the message to send,
 * and Execute hands it to the match processor.
 */
using Google.Protobuf;
using Lockstep;

public class UseCardCommand : GameNetwork.Command
{
    public byte handId;
    public Vector2d position;

    public static MessageParser<Viceprotocol.Commands.UseCardCommand> Parser
    {
        get { return Viceprotocol.Commands.UseCardCommand.Parser; }
    }

    public UseCardCommand(int playerId, byte handId, Vector2d position)
    {
        this.playerId = playerId;
        this.handId = handId;
        this.position = position;
    }

    public static UseCardCommand CreateFromProtocol(Viceprotocol.Commands.UseCardCommand protocol)
    {
        // The cast keeps only the low eight bits of HandId.
        return new UseCardCommand(protocol.PlayerId, (byte) protocol.HandId, new Vector2d(protocol.X, protocol.Y));
    }

    public override Viceprotocol.Commands.Command Id
    {
        get { return Viceprotocol.Commands.Command.UseCard; }
    }

    public override void Execute(MatchProcessor processor)
    {
        processor.UseCard(this);
    }

    public override IMessage CreateProtocol()
    {
        return new Viceprotocol.Commands.UseCardCommand { PlayerId = playerId, HandId = handId, X = position.x, Y = position.y };
    }
}
