/*
 * UpdateEnemy reads the other seat of a two-seat match: myPlayer 0 reads seat 1, and myPlayer 1
 * reads seat 0.
 */
using UnityEngine;
using UnityEngine.UI;

// The versus opponent's plate: "Name" and "Level".
public class EnemyInfo : MonoBehaviour
{
    public void UpdateEnemy()
    {
        var mc = GameContext.Instance.mc;
        var opponent = mc.players[1 - mc.myPlayer];
        transform.Find("Name").GetComponent<Text>().text = opponent.name;
        transform.Find("Level").GetComponent<Text>().text = opponent.level.ToString();
    }
}
