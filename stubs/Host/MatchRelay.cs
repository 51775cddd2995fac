// Stand-in for the game's UDP match relay: binds 127.0.0.1 on a free port (named in matchInfo.udp) and runs each match's
// lockstep for the player's seat beside idle seats. One datagram = 2-byte big-endian length + a protobuf message
// (src/Protocol/commands.proto). Pumped once a frame from the engine's per-frame hook, on game time; a network without
// delay: each frame it takes in every request the client has sent and waits for the client to take in each answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Google.Protobuf;
using Lockstep;
using UnityEngine;
using Viceprotocol.Commands;

namespace Host;

public sealed class MatchRelay : IDisposable
{
    public sealed class Match
    {
        public string id, created;
        public int type, step;
        public string[] players;
        public JSONObject initdata;
        public bool started, over, saved;
        public float clock;
        public readonly List<CommandPack> next = new();
        public readonly Dictionary<int, List<CommandPack>> steps = new();
        public readonly Dictionary<(int seat, int step), long> sums = new();
        public int[] ports;
    }

    class Peer { public Match match; public int seat; public readonly HashSet<int> seen = new(); }

    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
    static readonly FieldInfo Issued = typeof(MatchNetwork).GetField("incrementalId", Private),
        Sent = typeof(MatchNetwork).GetField("sentPackets", Private), Udp = typeof(MatchNetwork).GetField("udpClient", Private);
    const int Wait = 2000;
    public static MatchRelay Current;

    public readonly Dictionary<string, Match> Matches = new();
    readonly UdpClient udp = new(new IPEndPoint(IPAddress.Loopback, 0));
    readonly Dictionary<int, Peer> peers = new();
    readonly Dictionary<int, int> lastIds = new();
    readonly float stepTime = SimStepManager.STEP_MS.ToFloat();
    MatchNetwork client;
    int clientPort;

    public int Port => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

    public MatchRelay()
    {
        Current = this;
        EngineHost.OnTweens += Pump;
    }

    public void Dispose()
    {
        EngineHost.OnTweens -= Pump;
        udp.Dispose();
        if (Current == this) Current = null;
    }

    public Match Open(string id, int type, string[] players, string created, JSONObject initdata)
    {
        var m = new Match { id = id, type = type, players = players, created = created, initdata = initdata, ports = new int[players.Length] };
        Matches[id] = m;
        return m;
    }

    public Match Running(string userid) => Matches.Values.FirstOrDefault(m => !m.over && m.players.Contains(userid));

    public void Finish(string id)
    {
        if (id != null && Matches.TryGetValue(id, out var m)) m.over = m.saved = true;
    }

    // A seat's checksum of a step: seats that differ get Checksum and the match is not rejoined (an idle seat reports what it is given).
    public void Report(Match m, int seat, int step, long checksum)
    {
        m.sums[(seat, step)] = checksum;
        var known = Enumerable.Range(0, m.players.Length).Where(s => m.sums.ContainsKey((s, step))).Select(s => m.sums[(s, step)]);
        if (known.Distinct().Count() < 2 || m.over) return;
        m.over = true;
        var pack = new CommandPack { Command = Command.Checksum, Msg = new ChecksumCommand { Step = step, Checksum = checksum }.ToByteString() };
        foreach (int port in m.ports.Where(p => p > 0)) Send(port, new ServerMessage { Step = step, Pack = { pack } }, mc => mc.desynced);
    }

    void Pump(float dt)
    {
        var mc = UnityEngine.Object.FindObjectOfType<MatchController>();
        client = mc ? mc.matchNetwork : null;
        clientPort = 0;
        try { if (client != null && ((UdpClient)Udp.GetValue(client))?.Client?.LocalEndPoint is IPEndPoint local) clientPort = local.Port; }
        catch (ObjectDisposedException) { }
        SpinWait.SpinUntil(() =>
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            try { while (udp.Available > 0) Handle(udp.Receive(ref from), from.Port); }
            catch (SocketException) { }
            return clientPort == 0 || lastIds.GetValueOrDefault(clientPort) >= (int)Issued.GetValue(client);
        }, Wait);
        foreach (var m in Matches.Values.Where(m => m.started && !m.saved))
            for (m.clock += dt; m.clock >= stepTime; m.clock -= stepTime)
            {
                m.step++;
                m.steps[m.step] = m.next.Count > 0 ? new List<CommandPack>(m.next) : new List<CommandPack> { new CommandPack { Command = Command.None } };
                m.next.Clear();
                foreach (int port in m.ports.Where(p => p > 0)) SendStep(port, m, m.step);
            }
    }

    void Handle(byte[] bytes, int port)
    {
        var req = ClientRequest.Parser.ParseFrom(bytes, 2, bytes[0] << 8 | bytes[1]);
        lastIds[port] = Math.Max(lastIds.GetValueOrDefault(port), req.Id);
        var cmd = req.Pack?.Command ?? Command.None;
        var msg = req.Pack?.Msg ?? ByteString.Empty;
        if (cmd == Command.Auth)
        {
            var auth = AuthCommand.Parser.ParseFrom(msg);
            if (!Matches.TryGetValue(auth.MatchId, out var am) || am.over || Array.IndexOf(am.players, auth.Token) < 0) return;
            if (!peers.TryGetValue(port, out var known) || known.match != am)
                peers[port] = new Peer { match = am, seat = Array.IndexOf(am.players, auth.Token) };
            am.ports[peers[port].seat] = port;
            am.started = true;
        }
        if (!peers.TryGetValue(port, out var peer)) return;
        int id = req.Id;
        Send(port, new ServerMessage { Id = id }, mc => !Unacked(id));
        if (!peer.seen.Add(id)) return;
        var m = peer.match;
        switch (cmd)
        {
            case Command.UseCard:
            case Command.Emote:
                m.next.Add(req.Pack);
                break;
            case Command.Checksum:
                var sum = ChecksumCommand.Parser.ParseFrom(msg);
                Report(m, peer.seat, sum.Step, sum.Checksum);
                break;
            case Command.Resend:
                var resend = ResendCommand.Parser.ParseFrom(msg);
                for (int s = Math.Max(1, resend.StepFirst); s <= Math.Min(m.step, resend.StepLast); s++) SendStep(port, m, s);
                break;
            case Command.Reconnect:
                var data = new ReconnectCommand();
                foreach (var s in m.steps.Where(s => s.Value.Any(p => p.Command != Command.None)))
                    data.Steps.Add(new ReconnectStep { Step = s.Key, Pack = { s.Value } });
                int step = m.step;
                Send(port, new ServerMessage { Step = step, Pack = { new CommandPack { Command = Command.Reconnect, Msg = data.ToByteString() } } },
                    mc => mc.simulator.Started && (step == 0 || mc.commandManager.HasSteps(step)));
                break;
        }
    }

    void SendStep(int port, Match m, int step) =>
        Send(port, new ServerMessage { Step = step, Pack = { m.steps[step] } }, mc => mc.commandManager.HasSteps(step));

    bool Unacked(int id)
    {
        var sent = (Dictionary<int, byte[]>)Sent.GetValue(client);
        lock (sent) return sent.ContainsKey(id);
    }

    // Sends a message; to the client of this frame it waits until the client has taken it in.
    void Send(int port, ServerMessage message, Func<MatchController, bool> taken)
    {
        var body = message.ToByteArray();
        var bytes = new byte[body.Length + 2];
        bytes[0] = (byte)(body.Length >> 8);
        bytes[1] = (byte)body.Length;
        body.CopyTo(bytes, 2);
        try { udp.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, port)); }
        catch (SocketException) { return; }
        if (port == clientPort) SpinWait.SpinUntil(() => taken(client.GetMatchController()), Wait);
    }
}
