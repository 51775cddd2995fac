using System.Reflection;
using Lockstep;
using UnityEngine;

// Beside MatchController: steps the simulation every STEP_MS. Offline on its own clock; online only through steps that
// have arrived from the match server.
public class SimStepManager : MonoBehaviour
{
    public static readonly long STEP_MS = FixedMath.One / 10;

    public uint simStep;

    private Simulator simulator;
    private CommandManager commandManager;
    private MatchNetwork matchNetwork;
    private bool offline = true;
    private bool finished;
    private bool paused;
    private volatile bool reconnecting;
    private float speed = 1f;
    private float elapsed;

    public uint SimStep
    {
        get { return simStep; }
    }

    public void Setup(Simulator simulator, CommandManager commandManager, MatchNetwork matchNetwork)
    {
        this.simulator = simulator;
        this.commandManager = commandManager;
        this.matchNetwork = matchNetwork;

        // The scene wired each processor's matchController; it is private, so it is set here.
        var mc = GetComponent<MatchController>();
        var field = typeof(MatchProcessor).GetField("matchController", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var player in mc.players)
            field.SetValue(player, mc);
    }

    public Simulator GetSimulator()
    {
        return simulator;
    }

    public long GetStepTime()
    {
        return STEP_MS;
    }

    public void SetOffline(bool offline)
    {
        this.offline = offline;
    }

    public void SetSpeed(float speed)
    {
        this.speed = speed;
    }

    public void Pause()
    {
        paused = true;
    }

    public void FinishGame()
    {
        finished = true;
    }

    // Called from the network thread when the reconnect data has filled the steps so far: they are run at once, unseen.
    public void MarkForReconnectionSimulation()
    {
        reconnecting = true;
        simulator.Started = true;
    }

    void Update()
    {
        if (simulator == null || finished || paused)
            return;

        if (!offline)
            matchNetwork.Update();

        if (!simulator.Started)
            return;

        if (offline)
        {
            float stepTime = STEP_MS.ToFloat();
            elapsed += Time.deltaTime * speed;
            while (elapsed >= stepTime && !finished)
            {
                elapsed -= stepTime;
                Step();
            }
            return;
        }

        bool catchUp = reconnecting;
        reconnecting = false;
        simulator.EnableVisuals(!catchUp);
        while (!finished && commandManager.HasSteps(simStep + 1))
        {
            Step();
            matchNetwork.PostUpdateStep(this);
        }
        simulator.EnableVisuals(true);

        long last = commandManager.collection.LastStep;
        if (!finished && last > simStep + 1)
            matchNetwork.RequestMissingSteps((int) simStep + 1, (int) last - 1);
    }

    private void Step()
    {
        simStep++;
        foreach (var command in commandManager.GetCommands(simStep))
            simulator.ProcessCommand(command);
        simulator.Simulate(STEP_MS);
    }
}
