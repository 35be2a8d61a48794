/*
 * Represents one physical body part of the character. Awake caches the LimbController, the
 * rigidbody and every Joint2D on the object. Ground collisions and hazard contacts are reported to
 * the controller, and trigger entries are passed to WorldBlock.Interact. Once Deactivate removes
 * this component, nothing more is reported.
 */
using UnityEngine;

public class Limb : MonoBehaviour
{
    public LimbController limbController { get; private set; }

    public Rigidbody2D rb { get; private set; } // cache

    private Joint2D[] joints;
    public Joint2D ownJoint;

    private int groundLayer;

    public bool isActivated { get; private set; }

    private void Awake()
    {
        limbController = FindObjectOfType<LimbController>();
        rb = GetComponent<Rigidbody2D>();
        // Collects every Joint2D on this object; ownJoint is assigned separately and may be one of
        // them.
        joints = GetComponents<Joint2D>();
        isActivated = true;

        groundLayer = LayerMask.NameToLayer("Ground");
    }

    public void Deactivate()
    {
        isActivated = false;
        // Removes only this component; the rigidbody and joints stay, so the body keeps moving as
        // physics drives it.
        Destroy(this);
    }

    public Joint2D GetOwnJoint()
    {
        return ownJoint;
    }

    public void DisconnectAllJoints()
    {
        DisconnectSubJoints();
        DisconnectOwnJoint();
    }

    public void DisconnectSubJoints()
    {
        foreach (Joint2D currentJoint in joints)
        {
            if (currentJoint != null)
            {
                currentJoint.enabled = false;
            }
        }
    }

    public void DisconnectOwnJoint()
    {
        if (ownJoint != null)
        {
            ownJoint.enabled = false;
        }
    }

    public void SetActive(bool isActive)
    {
        // SetActive can be called before Awake has run, so the caches are filled here first.
        if (rb == null)
        {
            Awake();
        }
        // Kinematic bodies ignore gravity and forces, so limbs stay frozen until they are
        // activated.
        rb.isKinematic = !isActive;
    }

    public void AddForce(Vector3 force, bool forceResetVelocity = false)
    {
        if (forceResetVelocity)
        {
            // Clearing velocity first means the impulse alone decides the new motion.
            rb.velocity = Vector3.zero;
        }
        rb.AddForce(force, ForceMode2D.Impulse);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!isActivated) return;

        if (collision.collider.gameObject.layer == groundLayer)
        {
            // The first contact point is passed to the controller in this limb's local space.
            var collisionPoint = transform.InverseTransformPoint(collision.contacts[0].point);
            limbController.HitBlock(collision.relativeVelocity, collisionPoint);
        }

        var worldBlockList = collision.collider.gameObject.GetComponents<WorldBlock>();
        if (worldBlockList.Length != 0)
        {
            foreach (var currentBlock in worldBlockList)
            {
                // Each hazard block on the hit collider calls HitHazard; the controller ignores
                // repeats once it is dead.
                if (currentBlock.blockType == WorldBlock.Type.hazard)
                {
                    limbController.HitHazard(this, currentBlock, collision.contacts[0].point);
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!isActivated) return;
        
        var currentBlock = other.GetComponent<WorldBlock>();
        if(currentBlock == null)
        {
            return;
        }

        // Finish is signalled before Interact runs on the same block.
        if (currentBlock.blockType == 3)
        {
            limbController.HitFinish();
        }

        currentBlock.Interact();
    }
}
