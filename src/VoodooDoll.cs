using TransformableObjects;
using UnityEngine;

/// <summary>
/// While connected, every move of the doll in world space (since the previous frame, or since
/// connecting) is repeated on the human about its own pivot.
/// </summary>
public class VoodooDoll : MonoBehaviour
{
    public Transform human;
    public Transform doll;

    private bool connected;
    private bool followWasEnabled;
    private TransformData lastDoll;

    /// <summary>
    /// The holder's CustomFollow, if any, is paused while connected, so that only the doll's own
    /// moves reach the human. Disconnecting first hands over the moves not yet passed on.
    /// </summary>
    public bool Connected
    {
        get
        {
            return connected;
        }
        set
        {
            if (connected == value)
            {
                return;
            }

            CustomFollow follow = GetComponent<CustomFollow>();
            if (value)
            {
                lastDoll = new TransformData(doll, false);
                followWasEnabled = follow != null && follow.enabled;
            }
            else
            {
                MoveHuman();
                lastDoll = null;
            }

            connected = value;
            if (follow != null)
            {
                follow.enabled = !value && followWasEnabled;
            }
        }
    }

    protected virtual void LateUpdate()
    {
        if (connected)
        {
            MoveHuman();
        }
    }

    protected virtual void MoveHuman()
    {
        if (human == null || doll == null)
        {
            return;
        }

        TransformData now = new TransformData(doll, false);
        (new TransformData(human, false) + (now - lastDoll)).ApplyTo(human, false);
        lastDoll = now;
    }
}
