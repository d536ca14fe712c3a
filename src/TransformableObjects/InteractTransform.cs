using UnityEngine;

namespace TransformableObjects
{
    /// <summary>
    /// Sits on a controller and selects focusable and transformable objects for it, one at a time,
    /// with the controller's object as the interacting object.
    /// </summary>
    public class InteractTransform : MonoBehaviour
    {
        protected FocusableObject selectedObject;

        /// <summary>
        /// Unselects what the controller held before, unless it is the same object.
        /// </summary>
        public virtual void ForceSelect(GameObject objectToSelect)
        {
            FocusableObject focusable = objectToSelect != null ? objectToSelect.GetComponent<FocusableObject>() : null;
            if (focusable == null)
            {
                return;
            }

            if (selectedObject != null && selectedObject != focusable)
            {
                ForceUnselect();
            }

            focusable.Focus(gameObject);

            if (focusable.IsFocused())
            {
                selectedObject = focusable;
            }
        }

        public virtual void ForceUnselect()
        {
            if (selectedObject != null)
            {
                selectedObject.Unfocus(gameObject);
                selectedObject = null;
            }
        }
    }
}
