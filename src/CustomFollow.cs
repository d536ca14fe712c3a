using UnityEngine;

/// <summary>
/// Takes the followed object's world position and rotation after every frame's moves.
/// </summary>
public class CustomFollow : MonoBehaviour
{
    public GameObject gameObjectToFollow;

    public virtual void Follow()
    {
        if (gameObjectToFollow == null)
        {
            return;
        }

        transform.position = gameObjectToFollow.transform.position;
        transform.rotation = gameObjectToFollow.transform.rotation;
    }

    protected virtual void LateUpdate()
    {
        Follow();
    }
}
