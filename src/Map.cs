using Lockstep;
using UnityEngine;

// The field: playable area and placement zones per game type, grid snapping, and the zone colours shown while a card is held.
// Versus is 18 x 30 (each seat its half), coop and deathmatch 30 x 30 (coop: a team's half; deathmatch: a band at the seat's edge).
public class Map : MonoBehaviour
{
    private static readonly long GRID = FixedMath.Half;

    private MatchController.GameType GameType
    {
        get { return GameContext.Instance.mc ? GameContext.Instance.mc.gameType : MatchController.GameType.Versus; }
    }

    // The zones follow from the game type (MatchController.gameType); here the shown zone is cleared.
    public void GeneratePlacementZones(int myPlayer, MatchController.GameType gameType)
    {
        ResetColors();
    }

    public void GetPlayableArea(out Vector2d min, out Vector2d max)
    {
        int w = GameType == MatchController.GameType.Versus || GameType == MatchController.GameType.None ? 9 : 15;
        min = new Vector2d(-w, -15);
        max = new Vector2d(w, 15);
    }

    public void GetPlacementZone(int playerId, out Vector2d min, out Vector2d max)
    {
        GetPlayableArea(out min, out max);
        switch (GameType)
        {
            case MatchController.GameType.Deathmatch:
                int side = playerId & 3;
                if (side == 0) { min = new Vector2d(-7, -15); max = new Vector2d(7, -7); }
                else if (side == 1) { min = new Vector2d(-15, -7); max = new Vector2d(-7, 7); }
                else if (side == 2) { min = new Vector2d(-7, 7); max = new Vector2d(7, 15); }
                else { min = new Vector2d(7, -7); max = new Vector2d(15, 7); }
                break;
            case MatchController.GameType.Coop:
                if (playerId == 1 || playerId == 2) min.y = FixedMath.One;
                else max.y = -FixedMath.One;
                break;
            default:
                if (playerId == 1) min.y = FixedMath.One;
                else max.y = -FixedMath.One;
                break;
        }
    }

    public bool IsInsidePlayableArea(Vector2d position)
    {
        Vector2d min, max;
        GetPlayableArea(out min, out max);
        return Inside(position, min, max);
    }

    // Spells go anywhere on the field, units and buildings into the seat's zone.
    public Vector2d FindClosestPlacablePosition(Vector2d position, GameObject obj, int playerId, bool snap = true)
    {
        Vector2d min, max;
        if (IsSpell(obj))
            GetPlayableArea(out min, out max);
        else
            GetPlacementZone(playerId, out min, out max);

        var p = new Vector2d(position.x.Clamp(min.x, max.x), position.y.Clamp(min.y, max.y));
        return snap ? GetSnapPosition(p) : p;
    }

    public Vector2d GetSnapPosition(Vector2d position)
    {
        return new Vector2d(Snap(position.x), Snap(position.y));
    }

    public bool UpdatePlacement(Vector2d position, GameObject ghost, int playerId)
    {
        Vector2d min, max;
        if (IsSpell(ghost))
            GetPlayableArea(out min, out max);
        else
            GetPlacementZone(playerId, out min, out max);

        return Inside(position, min, max);
    }

    // Shows where the held card may go: the "PlacementZone" child covers the zone, tinted in the seat's colour.
    public void SetColors(int playerId, CardType type)
    {
        Vector2d min, max;
        if (type == CardType.Spell)
            GetPlayableArea(out min, out max);
        else
            GetPlacementZone(playerId, out min, out max);

        var zone = transform.Find("PlacementZone");
        zone.position = ((min + max) / FixedMath.Create(2)).ToVector3();
        zone.localScale = (max - min).ToVector3(1f);
        zone.GetComponent<SpriteRenderer>().color = GameUtil.Instance.GetPlateColor(playerId);
        zone.gameObject.SetActive(true);
    }

    public void ResetColors()
    {
        transform.Find("PlacementZone").gameObject.SetActive(false);
    }

    private static bool IsSpell(GameObject obj)
    {
        return obj.GetComponentsInChildren<Spell>(true).Length > 0;
    }

    private static bool Inside(Vector2d p, Vector2d min, Vector2d max)
    {
        return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
    }

    private static long Snap(long v)
    {
        long h = v + GRID / 2;
        return h - (h & (GRID - 1));
    }
}
