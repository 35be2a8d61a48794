/*
 * Serves as the base class for collectible blocks. Interact calls Pickup only while the block is
 * active; subclasses override Pickup and Deactivate. Deactivate hides the block, and Activate
 * restores it to the position it had at Awake and to unit scale. The static lastPickUpTime and
 * pickUps are shared by all pickables.
 */
using UnityEngine;

[RequireComponent(typeof(WorldBlock))]
public class Pickable : WorldBlock
{
    public static float lastPickUpTime;
    public static int pickUps;

    private Collider2D collider2d;
    private MeshRenderer meshRenderer;
    protected PickableController pickableController;

    private bool isActive = true;

    protected Vector3 originalPosition;

    protected override void Awake()
    {
        base.Awake();
        // Set after base Awake runs, so it replaces whatever type the base assigned.
        blockType = 5;
        pickableController = FindObjectOfType<PickableController>();

        collider2d = GetComponent<Collider2D>();
        meshRenderer = GetComponent<MeshRenderer>();

        originalPosition = transform.position;
    }

    public override void Interact()
    {
        if(isActive)
        {
            Pickup();
        }
    }

    public virtual void Activate()
    {
        // guard if this object have not been destroyed
        if(this == null)
        {
            return;
        }

        isActive = true;

        // The renderer is re-enabled only when a collider exists.
        if(collider2d != null)
        {
            collider2d.enabled = true;
            meshRenderer.enabled = true;
        }

        transform.position = originalPosition;
        transform.localScale = Vector3.one;
    }

    protected virtual void Pickup()
    {
        
    }

    protected virtual void Deactivate()
    {
        isActive = false;
        collider2d.enabled = false;
        meshRenderer.enabled = false;
        // A zero scale hides the block even though its object stays active.
        transform.localScale = Vector3.zero;
    }

    public override void HandleRescale()
    {

    }
}
