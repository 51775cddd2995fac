/*
 * Runs a match's UDP link to a game server. OnStart resolves the server, starts an asynchronous
 * receive loop and sends an authentication request; every outgoing command is then serialized,
 * framed with a two-byte length and stored until the server acknowledges its request id. Update
 * resends any unacknowledged packet older than the resend interval and cancels the match if
 * authentication gets no answer in time. Incoming datagrams from the server are parsed on the
 * receive callback, which clears acknowledged packets under a lock on sentPackets and passes step
 * commands, checksum reports and reconnect data to the command manager and match controller.
 */
using Google.Protobuf;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using Viceprotocol.Commands;

public class MatchNetwork
{
    /// <summary>
    /// Milliseconds an unacknowledged packet waits before it is sent again; this is checked only on
    /// every third Update.
    /// </summary>
    private readonly int MESSAGE_RESEND_MIN_TIME = 600;
    /// <summary>
    /// Milliseconds after the auth request is sent before a match with no auth reply is cancelled.
    /// </summary>
    private readonly int AUTH_NO_RESPONSE_CANCEL_TIME = 10000;
    private readonly float PACKET_SEND_DROP_RATE;

    private MatchController matchController;
    private CommandManager commandManager;
    private UdpClient udpClient;
    private IPEndPoint udpEndPoint = null;

    /// <summary>
    /// Last request id issued; it is incremented before use, so the first id is 1 and an id of 0
    /// from the server never matches a request.
    /// </summary>
    private int incrementalId;
    /// <summary>
    /// These three dictionaries share request ids as keys: the framed bytes to resend, which
    /// command each id carried, and when it was last sent. All access happens under the sentPackets
    /// lock because the receive callback may run on another thread.
    /// </summary>
    private Dictionary<int, byte[]> sentPackets = new Dictionary<int, byte[]>();
    private Dictionary<int, Command> requestIds = new Dictionary<int, Command>();
    private Dictionary<int, DateTime> packetTimestamps = new Dictionary<int, DateTime>();
    /// <summary>
    /// Steps already asked for through RequestMissingSteps; entries are not removed here, so each
    /// step is requested once.
    /// </summary>
    private HashSet<int> requestedSteps = new HashSet<int>();

    private int resendSteps;
    private uint lastStep;
    private DateTime authStart;
    private bool authenticated;
    private LostConnectionMessage lostConnectionMessage;

    public MatchNetwork(MatchController mc)
    {
        matchController = mc;
        commandManager = matchController.commandManager;
    }

    public void Update()
    {
        // Counts Update calls so resends are checked on every third call rather than on each one.
        resendSteps++;
        if (resendSteps >= 3)
            ResendUnprocessed();

        // authStart is set when OnStart sends the auth request, and authenticated becomes true
        // when that request is acknowledged.
        if (!authenticated && (DateTime.Now - authStart).TotalMilliseconds >= AUTH_NO_RESPONSE_CANCEL_TIME)
            matchController.CancelMatch();
    }

    public void PostUpdateStep(SimStepManager stepManager)
    {
        // Sends one checksum per new simulation step; a repeated or earlier step is skipped.
        if (stepManager.SimStep <= lastStep)
            return;

        lastStep = stepManager.SimStep;

        var checksumCommand = new ChecksumCommand();
        checksumCommand.Step = (int) stepManager.SimStep;
        checksumCommand.Checksum = stepManager.GetSimulator().CalculatePositionsChecksum();

        SendCommand(Command.Checksum, checksumCommand);
    }

    public MatchController GetMatchController()
    {
        return matchController;
    }

    public void SendGameCommand(GameNetwork.Command command)
    {
        SendCommand(command.Id, command.CreateProtocol());
    }

    public void RequestMissingSteps(int stepFirst, int stepLast)
    {
        // Each missing step gets its own single-step Resend request: for steps 5 to 7 with 6
        // already requested, requests go out for 5 and 7 only.
        for (var step = stepFirst; step <= stepLast; step++)
        {
            if (requestedSteps.Contains(step))
                continue;

            requestedSteps.Add(step);

            var resendCommand = new ResendCommand();
            resendCommand.StepFirst = step;
            resendCommand.StepLast = step;
            SendCommand(Command.Resend, resendCommand);
        }
    }

    private void ResendUnprocessed()
    {
        resendSteps = 0;

        // Locked because the receive callback removes acknowledged entries from sentPackets at the
        // same time.
        lock (sentPackets)
        {
            var now = DateTime.Now;
            foreach (var pack in sentPackets)
            {
                var ms = (now - packetTimestamps[pack.Key]).TotalMilliseconds;
                if (ms >= MESSAGE_RESEND_MIN_TIME)
                {
                    // A random draw against the drop rate decides whether this resend goes out;
                    // either way the timestamp is reset, so the packet waits another full
                    // interval.
                    if (UnityEngine.Random.value >= PACKET_SEND_DROP_RATE)
                    {
                        try
                        {
                            udpClient.Send(pack.Value, pack.Value.Length, udpEndPoint);
                        }
                        catch (SocketException e)
                        {
                            // Only an unreachable network shows the lost-connection message, and
                            // only if one was found in OnStart; other socket errors are ignored
                            // and the packet stays queued.
                            if (e.SocketErrorCode == SocketError.NetworkUnreachable && lostConnectionMessage)
                                lostConnectionMessage.OnLostConnection();
                        }
                    }

                    packetTimestamps[pack.Key] = now;
                }
            }
        }
    }

    public void OnStart(JSONObject data)
    {
        lostConnectionMessage = UnityEngine.Object.FindObjectOfType<LostConnectionMessage>();

        // Reads the server address, credentials and this client's player index from the match
        // data; the player count is the length of the players list.
        var host = data["host"].str;
        var port = (int) data["port"].n;
        var token = data["token"].str;
        var matchId = data["matchId"].str;
        var playerId = (int) data["playerId"].n;
        int numPlayers = data["players"].list.Count;

        matchController.GameStart(playerId);

        try
        {
            // If resolution throws, udpEndPoint stays null.
            udpEndPoint = GetIPEndPointFromHostName(host, port, false);
        }
        catch (Exception e)
        {
            // Do nothing. exception being thrown here prevents offline matches from running in the editor
        }

        // Port 0 lets the OS choose a local port; the receive loop starts before the auth request
        // so that its acknowledgement can be caught.
        udpClient = new UdpClient(0);
        udpClient.BeginReceive(ReceiveUdpData, this);

        // Authenticate
        var authCommand = new AuthCommand();
        authCommand.Token = token;
        authCommand.MatchId = matchId;
        authCommand.NumPlayers = numPlayers;

        // The auth request is stored like any other command, so it is resent until acknowledged;
        // authStart then starts the cancel timer.
        SendCommand(Command.Auth, authCommand);
        authStart = DateTime.Now;
    }

    public void Cleanup()
    {
        // Closing the client makes the pending receive end with ObjectDisposedException, which
        // stops the receive loop.
        if (udpClient != null)
            udpClient.Close();
    }

    public void SendReconnectCommand()
    {
        SendCommand(Command.Reconnect, new ReconnectCommand());
    }

    private void ReceiveUdpData(IAsyncResult result)
    {
        try
        {
            IPEndPoint sender = null;
            byte[] receiveBytes = udpClient.EndReceive(result, ref sender);
            try
            {
                // Datagrams from any address other than the resolved server are ignored.
                if (sender.Equals(udpEndPoint))
                    TryReadUdpMessage(receiveBytes);
            }
            catch (Exception e)
            {
                // A datagram that fails to read is dropped; the next one is still received.
            }
            // Re-arms the receive for the next datagram; an exception from EndReceive skips this
            // and ends the loop.
            udpClient.BeginReceive(ReceiveUdpData, this);
        }
        catch (ObjectDisposedException e)
        {
        }
        catch (Exception e)
        {
        }
    }

    private void SendCommand<T>(Command id, T cmd)
    {
        using (var protocolStream = new MemoryStream())
        {
            // Disposing the coded stream flushes its buffered bytes into protocolStream before
            // ToArray reads them.
            var protocolOutput = new CodedOutputStream(protocolStream);
            ((IMessage) cmd).WriteTo(protocolOutput);
            protocolOutput.Dispose();

            var cmdBytes = protocolStream.ToArray();
            SendBytes(id, cmdBytes);
        }
    }

    private void SendBytes(Command id, byte[] buffer)
    {
        using (var stream = new MemoryStream())
        {
            // Every send, including checksums and resend requests, takes a new id that the server
            // echoes back to acknowledge it.
            incrementalId++;

            // Frame layout: two length bytes, then the protobuf ClientRequest that wraps the
            // command id, its payload and the request id.
            stream.WriteByte(0); //placeholders for size
            stream.WriteByte(0);
            var cmdPack = new CommandPack()
            {
                Command = id,
                Msg = ByteString.CopyFrom(buffer)
            };

            var message = new ClientRequest()
            {
                Pack = cmdPack,
                Id = incrementalId
            };

            var protocolOutput = new CodedOutputStream(stream);

            message.WriteTo(protocolOutput);
            protocolOutput.Dispose();

            var msgBytes = stream.ToArray();

            // The length excludes the two prefix bytes and is written big-endian: a 30-byte body
            // makes a 32-byte packet with prefix bytes 0x00 0x1E.
            byte[] msgSize = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder((Int16) (msgBytes.Length - 2)));
            msgBytes [0] = msgSize [0];
            msgBytes [1] = msgSize [1];

            try
            {
                // The packet is sent before it is stored, so a failed send is still retried later
                // by ResendUnprocessed.
                udpClient.Send(msgBytes, msgBytes.Length, udpEndPoint);
            }
            catch (SocketException e)
            {
                if (e.SocketErrorCode == SocketError.NetworkUnreachable && lostConnectionMessage)
                    lostConnectionMessage.OnLostConnection();
            }

            lock (sentPackets)
            {
                sentPackets[incrementalId] = msgBytes;
                requestIds[incrementalId] = id;
                packetTimestamps[incrementalId] = DateTime.Now;
            }
        }
    }

    private void TryReadUdpMessage(byte[] data)
    {
        // Reads the same big-endian length prefix the client writes, then parses exactly that many
        // bytes after it.
        var msgSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(data, 0));

        using (MemoryStream stream = new MemoryStream(data, 2, msgSize))
        {
            var message = ServerMessage.Parser.ParseFrom(stream);

            //Handles responses
            if (message.Id > 0)
            {
                // A positive id acknowledges one of this client's requests; removing it from
                // sentPackets stops its resends.
                lock (sentPackets)
                {
                    HandleResponses(message.Id);
                    sentPackets.Remove(message.Id);
                }
            }

            //Handles commands
            if (message.Pack.Count > 0)
                HandleMessage(message);
        }
    }

    private void HandleResponses(int id)
    {
        if (requestIds.ContainsKey(id))
        {
            // Only the auth acknowledgement has a side effect: it marks the link authenticated,
            // which stops the cancel timeout in Update.
            if (requestIds[id] == Command.Auth)
            {
                authenticated = true;
                matchController.OnPlayerAuthenticated();
            }

            requestIds.Remove(id);
        }
    }

    private void HandleMessage(ServerMessage message)
    {
        var step = message.Step;
        // Read once before the loop, so if the step was already known, for example a resent step,
        // its card and emote commands are skipped as duplicates.
        var hasSteps = commandManager.HasSteps(step);

        for (int i = 0; i < message.Pack.Count; i++)
        {
            var id = message.Pack[i].Command;
            var msg = message.Pack[i].Msg;

            switch (id)
            {
                case Command.None:
                {
                    // Rechecked here because hasSteps was read before the loop; an empty step is
                    // created so the step exists even with no commands.
                    if (!hasSteps && !commandManager.HasSteps(step))
                        commandManager.collection.CreateStep(step);
                }
                    break;

                case Command.UseCard:
                {
                    if (!hasSteps)
                    {
                        var protocol = UseCardCommand.Parser.ParseFrom(msg);
                        commandManager.collection.AddCommand(step, UseCardCommand.CreateFromProtocol(protocol));
                    }
                }
                    break;

                case Command.Emote:
                {
                    if (!hasSteps)
                    {
                        var protocol = EmoteCommand.Parser.ParseFrom(msg);
                        commandManager.collection.AddCommand(step, EmoteCommand.CreateFromProtocol(protocol));
                    }
                }
                    break;

                case Command.Checksum:
                {
                    // A Checksum message from the server is taken as a desync report, and no
                    // payload is read.
                    matchController.desynced = true;
                    break;
                }

                case Command.Reconnect:
                {
                    var protocol = ReconnectCommand.Parser.ParseFrom(msg);
                    // Reconnect data is applied even if the step already exists, and the step
                    // manager is then marked to re-simulate.
                    commandManager.InitCommandsFromReconnectData(protocol, step);
                    matchController.stepManager.MarkForReconnectionSimulation();
                    break;
                }
            }
        }
    }

    public static IPEndPoint GetIPEndPointFromHostName(string hostName, int port, bool throwIfMoreThanOneIP)
    {
        // Uses the first resolved address; with throwIfMoreThanOneIP false, extra addresses are
        // ignored.
        var addresses = Dns.GetHostAddresses(hostName);
        if (addresses.Length == 0)
        {
            throw new ArgumentException(
                "Unable to retrieve address from specified host name.",
                "hostName"
            );
        }
        else if (throwIfMoreThanOneIP && addresses.Length > 1)
        {
            throw new ArgumentException(
                "There is more that one IP address to the specified host.",
                "hostName"
            );
        }
        return new IPEndPoint(addresses[0], port); // Port gets validated here.
    }
}
