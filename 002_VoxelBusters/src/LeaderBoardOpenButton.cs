/*
 * Wires the Button on this object so each click asks the scene's GameServicesController to open
 * the leaderboard named in the inspector, with all-time scope.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using VoxelBusters.NativePlugins;

public class LeaderBoardOpenButton : MonoBehaviour
{
    public string leaderboardName;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(ClickButton);
    }

    private void ClickButton()
    {
        FindObjectOfType<GameServicesController>().OpenLeaderboard(leaderboardName, eLeaderboardTimeScope.ALL_TIME);
    }
}
