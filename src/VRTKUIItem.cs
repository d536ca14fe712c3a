using UnityEngine;
using UnityEngine.UI;

public class VRTKUIItem : MonoBehaviour {

    public bool IsOpen => VRTKUIManager.instance.IsItemOpen( this );

    public VRTKUIItemLocation location;

    public bool forceFocus = false;

    public int priority = 0;

    /// <summary>
    /// If the manager refuses to open the item, it deactivates itself. The resulting OnDisable call
    /// to CloseItem then returns false because the item was never listed.
    /// </summary>
    private void OnEnable()
    {
        if(!IsOpen) // Prevents OnEnable from being called twice when trying to reopen an already open item
        {
            bool success = VRTKUIManager.instance.OpenItem( this );
            if (!success)
                gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        VRTKUIManager.instance.CloseItem( this );
    }
}
