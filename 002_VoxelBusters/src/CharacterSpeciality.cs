/*
 * Base class for character powers, of which only one is current at a time, tracked in the static
 * currentCharacterSpeciality. Activate first turns off the previous current power, then claims the
 * slot. Subclasses override Activate and Deactivate and call the base versions. When the static
 * useSpeciality switch is false, each instance removes itself in Awake.
 */
using UnityEngine;


public class CharacterSpeciality : MonoBehaviour
{
    public static bool useSpeciality = false;
    public bool specialityActivated { get; private set; }
    public static CharacterSpeciality currentCharacterSpeciality;
    public string description;

    protected virtual void Awake()
    {
        if (!useSpeciality)
        {
            Destroy(this);
        }
        // Destroy is deferred to the end of the frame, so this line still runs and copies the
        // description even when the component is being removed.
        GetComponent<GameCharacter>().description = description;
    }

    public virtual void Activate()
    {
        Debug.Log("Activating character speciality: " + this);
        DeactivateCurrent();
        specialityActivated = true;
        currentCharacterSpeciality = this;
    }

    private void DeactivateCurrent()
    {
        if (currentCharacterSpeciality != null)
        {
            currentCharacterSpeciality.Deactivate();
        }
    }

    public virtual void Deactivate()
    {
        specialityActivated = false;
    }

    private void OnDestroy()
    {
        // Only this power is turned off, and only while it is the current one.
        if (currentCharacterSpeciality == this)
        {
            DeactivateCurrent();
        }
    }
}
