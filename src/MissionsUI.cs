/*
 * Fills each configured mission slot from MissionsManager when enabled, then refreshes the slot
 * timers on a throttle.
 */
using UnityEngine;

public class MissionsUI : MonoBehaviour
{
    [SerializeField] private MissionSlot[] missions;

    private float nextTimerUpdate;

    void OnEnable()
    {
        for (int i = 0; i < missions.Length; i++)
        {
            missions[i].Populate(MissionsManager.Instance().GetActiveMission(missions[i].slot));
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.time > nextTimerUpdate)
        {
            for (int i = 0; i < missions.Length; i++)
            {
                missions[i].UpdateTimer();
            }
            // Refreshes run at most every 0.25 seconds of game time rather than every frame.
            nextTimerUpdate = Time.time + 0.25f;
        }
    }
}
