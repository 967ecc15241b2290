using UnityEngine;

/// <summary>
/// Receiver for SimpleRotateInteractible, which calls Trigger on each accepted touch.
/// </summary>
public class SimpleTriggerInteractible : MasterBehaviour
{
    public virtual void Trigger ()
    {
        //Base implementation is empty since this interactible does nothing on trigger by itself
    }
}
