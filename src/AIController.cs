using Lockstep;
using UnityEngine;

// Plays the cards of seat teamId as its energy allows: about every actionFrequency seconds (slower when less skilled)
// a card it can pay for, units and buildings into its zone (against an intruder when skill lets it notice),
// spells onto the enemy nearest its headquarters or, by reputationSkill, onto an enemy crown building.
public class AIController : MonoBehaviour
{
    public enum Difficulty
    {
        FakePlayer
    }

    public Difficulty difficulty;
    public int teamId;
    public float actionFrequency = 1f;
    public float skill;
    public float reputationSkill;

    private float timer;
    private long pendingStep;

    void Update()
    {
        var mc = GameContext.Instance.mc;
        if (!mc || mc.hqsAlive == null || !mc.simulator.Started || mc.GetResult() != MatchController.GameResult.None)
            return;

        var player = mc.players[teamId];
        timer -= Time.deltaTime;
        if (timer > 0 || !player.IsAlive() || mc.stepManager.SimStep < pendingStep)
            return;
        timer = actionFrequency * (2f - skill - 0.5f * reputationSkill) * Random.Range(0.75f, 1.5f);

        int handId = Random.Range(0, player.hand.Length);
        var card = player.GetCardFromHand(handId);
        if (card.GetSummonCost() > player.GetAvailableEnergy())
            return;

        var hq = FindHeadquarters(mc);
        if (hq == null)
            return;

        Vector2d position;
        if (card.type == CardType.Spell)
        {
            var target = Random.value < reputationSkill ? null : hq.FindNearestEnemy(FixedMath.Create(12));
            if (target == null)
                target = hq.FindNearestEnemy(0, true);
            if (target == null)
                return;
            position = target.position;
        }
        else
        {
            Vector2d min, max;
            mc.map.GetPlacementZone(teamId, out min, out max);
            var intruder = Random.value < skill ? hq.FindNearestEnemy(FixedMath.Create(10)) : null;
            position = intruder != null
                ? mc.map.GetSnapPosition(new Vector2d(intruder.position.x.Clamp(min.x, max.x), intruder.position.y.Clamp(min.y, max.y)))
                : FrontPosition(mc.map, min, max);
        }

        pendingStep = mc.stepManager.SimStep + 1;
        mc.commandManager.collection.AddCommand(pendingStep, new UseCardCommand(teamId, (byte) handId, position));
    }

    private CrownBuilding FindHeadquarters(MatchController mc)
    {
        foreach (var building in mc.defaultBuildings)
        {
            var crown = building.GetComponent<CrownBuilding>();
            if (crown.team == teamId && crown.headquarters && crown.alive)
                return crown;
        }
        return null;
    }

    // A point of the seat's zone, drawn toward the middle of the field.
    private Vector2d FrontPosition(Map map, Vector2d min, Vector2d max)
    {
        var random = new Vector2d(FixedMath.Lerp(min.x, max.x, FixedMath.Create(Random.value)), FixedMath.Lerp(min.y, max.y, FixedMath.Create(Random.value)));
        var front = new Vector2d(0L.Clamp(min.x, max.x), 0L.Clamp(min.y, max.y));
        return map.GetSnapPosition(new Vector2d(FixedMath.Lerp(random.x, front.x, FixedMath.Create(Random.Range(0.4f, 0.9f))),
            FixedMath.Lerp(random.y, front.y, FixedMath.Create(Random.Range(0.7f, 1f)))));
    }
}
