using UnityEngine;

/// <summary>
/// Stays at the followed object but faces orbitTowards, so its children circle the followed object
/// on the side of orbitTowards.
/// </summary>
public class CustomFollow_Orbital : CustomFollow
{
    public GameObject orbitTowards;

    public override void Follow()
    {
        base.Follow();

        if (gameObjectToFollow == null || orbitTowards == null)
        {
            return;
        }

        Vector3 direction = orbitTowards.transform.position - transform.position;
        if (direction != Vector3.zero)
        {
            transform.rotation = Quaternion.LookRotation(direction);
        }
    }
}
