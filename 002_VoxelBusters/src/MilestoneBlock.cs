/*
 * Marks progress along a level. When a living player collider enters its trigger, the block
 * becomes the selected level's current milestone, and LevelObject adds its stored distance from
 * start when it computes the completion percent. totalDistance is static and shared by every
 * milestone.
 */
using UnityEngine;

public class MilestoneBlock : WorldBlock
{
    public static float totalDistance;
    private float distanceFromStart;
    private LevelObject levelObject;
    private int playerLayer;

    protected override void Awake()
    {
        base.Awake();
        playerLayer = LayerMask.NameToLayer("Player");
    }

    protected override void Start()
    {
        base.Start();
        // Takes whichever level is selected when Start runs.
        levelObject = FindObjectOfType<LevelController>().GetSelectedLevelObject();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.gameObject.layer != playerLayer)
        {
            return;
        }

        if(LimbController.currentLimbController.isDead)
        {
            return;
        }

        levelObject.SetMilestone(this);
    }

    public void SetDistanceFromStart(float newDistanceFromStart)
    {
        distanceFromStart = newDistanceFromStart;
    }

    public float GetDistanceFromStart()
    {
        return distanceFromStart;
    }

    public float GetTotalDistance()
    {
        return totalDistance;
    }
}
