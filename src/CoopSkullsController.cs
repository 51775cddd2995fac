using UnityEngine;

// Coop skulls (enabled by MatchController in coop): 1, 2 or 3 once 2, 5 or all 8 of the enemy team's crown buildings fell.
public class CoopSkullsController : MonoBehaviour
{
    void Update()
    {
        var mc = GameContext.Instance.mc;
        if (!mc || mc.hqsAlive == null || mc.stepManager.SimStep == 0 || mc.gameType != MatchController.GameType.Coop)
            return;

        var enemies = GameUtil.Instance.GetEnemyTeamIds(mc.myPlayer);
        GetComponent<SkullController>().ShowSkulls(Skulls(mc, enemies.Key, enemies.Value), Skulls(mc, mc.myPlayer, GameUtil.Instance.GetTeammateId(mc.myPlayer)));
    }

    private static int Skulls(MatchController mc, int a, int b)
    {
        int fallen = 8 - mc.crownTowersAlive[a] - mc.crownTowersAlive[b];
        return fallen >= 8 ? 3 : fallen >= 5 ? 2 : fallen >= 2 ? 1 : 0;
    }
}
