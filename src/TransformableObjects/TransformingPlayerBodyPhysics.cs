using UnityEngine;
using VRTK;

namespace TransformableObjects
{
    /// <summary>
    /// Sits on the player's body and reports when it steps onto or off a transformable object: each
    /// frame the ground is whatever a ray straight down from just above the body hits first.
    /// </summary>
    public class TransformingPlayerBodyPhysics : MonoBehaviour
    {
        /// <summary>
        /// The ray starts this far above the body, so ground level with the feet is still found.
        /// </summary>
        protected const float rayStartHeight = 0.1f;

        protected TransformableObject currentGround;

        public event BodyPhysicsEventHandler StartStandingOnTransformableGround;

        public event BodyPhysicsEventHandler StopStandingOnTransformableGround;

        protected virtual void Update()
        {
            TransformableObject ground = null;
            RaycastHit hit;

            if (Physics.Raycast(transform.position + Vector3.up * rayStartHeight, Vector3.down, out hit))
            {
                ground = hit.collider.GetComponentInParent<TransformableObject>();
            }

            if (ground == currentGround)
            {
                return;
            }

            TransformableObject previous = currentGround;
            currentGround = ground;

            if (previous != null && StopStandingOnTransformableGround != null)
            {
                StopStandingOnTransformableGround(this, new BodyPhysicsEventArgs() { target = previous.gameObject });
            }

            if (ground != null && StartStandingOnTransformableGround != null)
            {
                StartStandingOnTransformableGround(this, new BodyPhysicsEventArgs() { target = ground.gameObject });
            }
        }
    }
}
