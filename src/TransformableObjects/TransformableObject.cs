using System.Collections.Generic;
using UnityEngine;

namespace TransformableObjects
{
    public delegate void TransformableObjectEventHandler(object sender, TransformableObjectEventArgs e);

    public class TransformableObjectEventArgs : System.EventArgs
    {
        public GameObject interactingObject;
    }

    /// <summary>
    /// A focusable object whose focus is its selection for the transform tools. It knows the
    /// transformables directly below it in the hierarchy, and shows selectedColor while selected.
    /// </summary>
    public class TransformableObject : FocusableObject
    {
        /// <summary>
        /// While false (for example while a player stands on it) the object can't be selected.
        /// </summary>
        public bool isTransformable = true;

        public Color selectedColor = Color.cyan;

        /// <summary>
        /// The nearest transformables below this one; kept up to date as objects change parent.
        /// </summary>
        [System.NonSerialized]
        public List<TransformableObject> children = new List<TransformableObject>();

        protected TransformableObject parentTransformable;
        protected Dictionary<Renderer, MaterialPropertyBlock> unselectedBlocks;

        public event TransformableObjectEventHandler TransformableObjectSelected;

        public event TransformableObjectEventHandler TransformableObjectUnselected;

        public virtual bool IsSelected()
        {
            return IsFocused();
        }

        public override void Focus(GameObject interactingObject)
        {
            if (isTransformable)
            {
                base.Focus(interactingObject);
            }
        }

        /// <summary>
        /// Re-parents the object (null: to the scene root), keeping its world pose.
        /// </summary>
        public virtual void SetParent(TransformableObject parent)
        {
            transform.parent = parent != null ? parent.transform : null;
            UpdateParentTransformable();
        }

        /// <summary>
        /// The colour covers this object down to its child transformables and tools; the property
        /// blocks it had before are restored once it is unselected.
        /// </summary>
        public virtual void UpdateObjectColor()
        {
            List<GameObject> stopAt = new List<GameObject>();
            foreach (TransformableObject child in children)
            {
                if (child != null)
                {
                    stopAt.Add(child.gameObject);
                }
            }
            foreach (TransformToolsManager manager in GetComponentsInChildren<TransformToolsManager>(true))
            {
                stopAt.Add(manager.gameObject);
            }

            if (IsSelected())
            {
                if (unselectedBlocks == null)
                {
                    unselectedBlocks = gameObject.GetPropertyBlocksRecursive(stopAt);
                }
                gameObject.SetColorRecursive(selectedColor, stopAt);
            }
            else if (unselectedBlocks != null)
            {
                gameObject.SetPropertyBlocksRecursive(unselectedBlocks, stopAt);
                unselectedBlocks = null;
            }
        }

        /// <summary>
        /// Listeners hear of the selection before it is coloured, so the tools have left the object
        /// by then.
        /// </summary>
        protected override void OnFocused(GameObject interactingObject)
        {
            base.OnFocused(interactingObject);

            if (TransformableObjectSelected != null)
            {
                TransformableObjectSelected(this, new TransformableObjectEventArgs() { interactingObject = interactingObject });
            }

            UpdateObjectColor();
        }

        protected override void OnUnfocused(GameObject interactingObject)
        {
            UpdateObjectColor();

            base.OnUnfocused(interactingObject);

            if (TransformableObjectUnselected != null)
            {
                TransformableObjectUnselected(this, new TransformableObjectEventArgs() { interactingObject = interactingObject });
            }
        }

        protected virtual void Awake()
        {
            UpdateParentTransformable();
        }

        protected virtual void OnTransformParentChanged()
        {
            UpdateParentTransformable();
        }

        protected virtual void OnDestroy()
        {
            if (parentTransformable != null)
            {
                parentTransformable.children.Remove(this);
            }
        }

        /// <summary>
        /// Moves this object into the children list of the nearest transformable above it.
        /// </summary>
        protected virtual void UpdateParentTransformable()
        {
            TransformableObject newParent = null;
            for (Transform p = transform.parent; p != null && newParent == null; p = p.parent)
            {
                newParent = p.GetComponent<TransformableObject>();
            }

            if (parentTransformable != null && parentTransformable != newParent)
            {
                parentTransformable.children.Remove(this);
            }
            if (newParent != null && !newParent.children.Contains(this))
            {
                newParent.children.Add(this);
            }

            parentTransformable = newParent;
        }
    }
}
