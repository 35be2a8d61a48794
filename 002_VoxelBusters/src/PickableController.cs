/*
 * Resets pickables around each play session through registered events. select_level marks the
 * cached list as stale. start_game rescans the scene when needed, reactivates each surviving
 * pickable and zeroes the diamond count. stop_playing destroys the Pickable components and drops
 * the list, so the next start rescans.
 */
using UnityEngine;

public class PickableController : MonoBehaviour
{
    public GameObject flyTarget;

    private bool levelChanged = true;
    private Pickable[] pickables;

    public static int diamondsCollectedLastLife;

    private void Awake()
    {
        var eventDelegateCreator = FindObjectOfType<EventDelegateCreator>();
        eventDelegateCreator.GetEventDelegate("select_level").Register(SelectLevelCallback, -1);
        eventDelegateCreator.GetEventDelegate("start_game").Register(StartGameCallback, -1);
        eventDelegateCreator.GetEventDelegate("stop_playing").Register(StopPlayingCallback, -1);
    }

    public void SelectLevelCallback()
    {
        levelChanged = true;
    }
    
    public void StartGameCallback()
    {
        // After a stop the list is null, so it is rescanned even without a level change.
        if (levelChanged || pickables == null)
        {
            pickables = FindObjectsOfType<Pickable>();
            levelChanged = false;
        }

        foreach (Pickable pickable in pickables)
        {
            // Entries can be destroyed between scans, so null ones are skipped.
            if(pickable != null)
            {
                pickable.Activate();
            }
        }

        diamondsCollectedLastLife = 0;
    }

    public void StopPlayingCallback()
    {
        // None are held when the stop comes before a start, or again after a stop.
        if (pickables == null)
        {
            return;
        }

        foreach (var pickable in pickables)
        {
            // Destroys only the Pickable component, not its GameObject.
            Destroy(pickable);
        }

        pickables = null;
    }
}
