using VRTK;

/// <summary>
/// A snap drop zone that can be told which object to unsnap, so it never drops another one.
/// </summary>
public class SuperDropZone : VRTK_SnapDropZone
{
    public virtual void ForceUnsnap(VRTK_InteractableObject interactable)
    {
        if (interactable != null && interactable.IsInSnapDropZone() && interactable.GetStoredSnapDropZone() == this)
        {
            ForceUnsnap();
        }
    }
}
