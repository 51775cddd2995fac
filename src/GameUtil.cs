using System.Collections.Generic;
using UnityEngine;

// Seats, teams and their colours. Versus: seats 0 and 1. Coop: teams {0, 3} and {1, 2}. Deathmatch: every seat alone.
public class GameUtil
{
    public static readonly GameUtil Instance = new GameUtil();

    private static readonly Color[] teamColors =
    {
        new Color(0.85f, 0.2f, 0.2f), new Color(0.2f, 0.45f, 0.9f), new Color(0.25f, 0.75f, 0.3f), new Color(0.95f, 0.8f, 0.2f)
    };

    public Color[] healthbarbgColors =
    {
        new Color(0.4f, 0.1f, 0.1f), new Color(0.1f, 0.2f, 0.4f), new Color(0.1f, 0.35f, 0.15f), new Color(0.45f, 0.4f, 0.1f)
    };
    public Sprite[] informationHealtbarSprites = new Sprite[4];
    public Sprite[] informationLevelSprites = new Sprite[4];

    public int GetTeamIndex(int team)
    {
        return team < 0 ? 0 : team % teamColors.Length;
    }

    // The side of the field the seat looks from: 0 bottom, 1 left, 2 top, 3 right.
    public int GetTeamIdForCamera(int playerId, MatchController.GameType type)
    {
        switch (type)
        {
            case MatchController.GameType.Deathmatch:
                return playerId;
            case MatchController.GameType.Coop:
                return playerId == 1 || playerId == 2 ? 2 : 0;
            default:
                return playerId == 1 ? 2 : 0;
        }
    }

    // The colour of seat i; seen from playerId (when >= 0) it is the first colour for its team and the second for enemies.
    public Color GetTeamColor(int i, int playerId = -1)
    {
        return teamColors[GetTeamIndex(i)];
    }

    public Color GetPlateColor(int playerId)
    {
        return teamColors[GetTeamIndex(playerId)];
    }

    public int GetTeammateId(int playerId)
    {
        return 3 - playerId;
    }

    public KeyValuePair<int, int> GetEnemyTeamIds(int playerId)
    {
        return playerId == 0 || playerId == 3 ? new KeyValuePair<int, int>(1, 2) : new KeyValuePair<int, int>(0, 3);
    }

    public bool AreTeammates(int a, int b)
    {
        if (a == b)
            return true;
        var mc = GameContext.Instance.mc;
        return mc != null && mc.gameType == MatchController.GameType.Coop && GetTeammateId(a) == b;
    }
}
