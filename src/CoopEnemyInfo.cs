/*
 * Fills four player panels with name, level, boost text and plate color from MatchProcessor data.
 * Awake finds each panel's widgets by child name. The deathmatch layout rotates the players so the
 * local player is in panel 0. The coop layout puts the local player and the teammate in panels 0
 * and 3 and the opponents in panels 1 and 2.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CoopEnemyInfo : MonoBehaviour
{
    private List<Text> playerNames = new List<Text>();
    private List<Text> playerLevels = new List<Text>();
    private List<Text> playerRep = new List<Text>();
    private List<Image> playerColors = new List<Image>();

    private void Awake()
    {
        // Requires children Player0 through Player3, each with the named descendants. A missing
        // one throws when GetComponent is called on null.
        for(int i=0; i<4; i++)
        {
            var player = transform.Find("Player" + i);
            playerLevels.Add(player.FindDeepChild("LevelText").GetComponent<Text>());
            // Every panel's name text is looked up under the child named Player0Name, whatever its
            // index.
            playerNames.Add(player.FindDeepChild("Player0Name").GetComponent<Text>());
            playerRep.Add(player.FindDeepChild("Protection").GetComponent<Text>());
            playerColors.Add(player.GetComponent<Image>());
        }
    }

    public void UpdatePlayerInfoDM(MatchProcessor[] players)
    {
        int position = GameContext.Instance.mc.myPlayer;
        for(int i=0; i<players.Length; i++)
        {
            // Example: with 4 players and myPlayer 2, panels 0 to 3 show players 2, 3, 0, 1. More
            // than four players would index past the four panels.
            var player = players[(position + i) % players.Length];
            SetPlayerInfo(i, player);
        }
    }

    public void UpdatePlayerInfoCoop(MatchProcessor[] players)
    {
        int position = GameContext.Instance.mc.myPlayer;
        int teammatePos = GameUtil.Instance.GetTeammateId(position);

        // Positions 0 and 2 put the local player in panel 0 and the teammate in panel 3. Positions
        // 1 and 3 swap these. Opponents are players 1 and 2 for positions 0 and 3, and players 3
        // and 0 for positions 1 and 2. Any other position changes nothing.
        switch(position)
        {
            case 0:
                {
                    SetPlayerInfo(0, players[position]);
                    SetPlayerInfo(1, players[1]);
                    SetPlayerInfo(2, players[2]);
                    SetPlayerInfo(3, players[teammatePos]);
                }
                break;

            case 2:
                {
                    SetPlayerInfo(0, players[position]);
                    SetPlayerInfo(1, players[3]);
                    SetPlayerInfo(2, players[0]);
                    SetPlayerInfo(3, players[teammatePos]);
                }
                break;

            case 1:
                {
                    SetPlayerInfo(3, players[position]);
                    SetPlayerInfo(1, players[3]);
                    SetPlayerInfo(2, players[0]);
                    SetPlayerInfo(0, players[teammatePos]);
                }
                break;

            case 3:
                {
                    SetPlayerInfo(3, players[position]);
                    SetPlayerInfo(1, players[1]);
                    SetPlayerInfo(2, players[2]);
                    SetPlayerInfo(0, players[teammatePos]);
                }
                break;
        }
    }

    private void SetPlayerInfo(int panel, MatchProcessor proc)
    {
        playerNames[panel].text = proc.name;
        playerLevels[panel].text = proc.level.ToString();
        // The boost text comes from GodfatherUtil, and the color is keyed by the player id, not
        // the panel.
        playerRep[panel].text = GodfatherUtil.GetBoostString(proc.GetGodfatherBoost());
        playerColors[panel].color = GameUtil.Instance.GetPlateColor(proc.GetPlayerId());
    }
}
