using System.Collections.Generic;

// Shown where a card was played: after the card's deploy time its units or building start acting, and it goes.
public class DeployActivator : SimObject
{
    private long deployTime;
    private long elapsed;
    private List<MapObject> objects;

    public void Setup(long deployTime, List<MapObject> objects, int playerId)
    {
        this.deployTime = deployTime;
        this.objects = objects;
        if (objects.Count > 0)
            position = objects[0].position;
        GetComponent<UnityEngine.UI.Image>().color = GameUtil.Instance.GetPlateColor(playerId);
    }

    public override void Simulate(long delta)
    {
        elapsed += delta;
        if (elapsed < deployTime)
            return;

        foreach (var o in objects)
        {
            if (!o.dead)
                o.Deploy();
        }
        Remove();
    }
}
