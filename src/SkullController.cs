using UnityEngine;

// The skulls won so far, as lit "Skull0".."Skull2" under mySkulls and opponentSkulls. In versus a seat has one per fallen
// enemy crown building, all three once the enemy headquarters falls; coop sets them through CoopSkullsController.
public class SkullController : MonoBehaviour
{
    public GameObject mySkulls;
    public GameObject opponentSkulls;

    void Update()
    {
        var mc = GameContext.Instance.mc;
        if (!mc || mc.hqsAlive == null || mc.stepManager.SimStep == 0 || mc.gameType != MatchController.GameType.Versus)
            return;

        int enemy = 1 - mc.myPlayer;
        ShowSkulls(Skulls(mc, enemy), Skulls(mc, mc.myPlayer));
    }

    public void ShowSkulls(int mine, int opponent)
    {
        Light(mySkulls, mine);
        Light(opponentSkulls, opponent);
    }

    private static int Skulls(MatchController mc, int enemy)
    {
        return mc.hqsAlive[enemy] ? 3 - mc.crownTowersAlive[enemy] : 3;
    }

    private static void Light(GameObject skulls, int count)
    {
        if (!skulls)
            return;
        for (int i = 0; i < 3; i++)
            skulls.transform.Find("Skull" + i).gameObject.SetActive(i < count);
    }
}
