/*
 * Runs the base avatar's lifecycle hooks and transform following only when the networked view
 * found on this object's parents or children reports IsMine, so copies owned by other peers are
 * left untouched.
 */
using UnityEngine;
using BeamNetworking;
using VRTK;

public class NetworkVRTKAvatar : VRTKAvatar
{
    /// <summary>
    /// Cached view, filled on the first read of BeamView.
    /// </summary>
    private BeamView beamView;

    public BeamView BeamView
    {
        get 
        {
            // Searches parents first (which includes this object), then children; if neither has
            // one, the field stays null, the search repeats on every access, and reading IsMine
            // then throws.
            if (beamView == null)
            {
                beamView = GetComponentInParent<BeamView>();

                if (beamView == null)
                {   
                    beamView = GetComponentInChildren<BeamView>();   
                }
            }

            return beamView;
        }
    }
    
    /// <summary>
    /// Base setup is skipped entirely for copies this peer does not own.
    /// </summary>
    protected override void Awake()
    {
        if (BeamView.IsMine)
        {
            base.Awake();
        }
    }

    protected override void OnDestroy()
    {
        if (BeamView.IsMine)
        {
            base.OnDestroy();
        }
    }

    protected override void OnEnable()
    {
        if (BeamView.IsMine)
        {
            base.OnEnable();
        }
    }

    protected override void OnDisable()
    {
        if (BeamView.IsMine)
        {
            base.OnDisable();
        }
    }

    protected override void Action()
    {
        if (BeamView.IsMine)
        {
            // Only the owning peer updates these five followed transforms.
            FollowTransform(playArea, true, headsetTransform, playAreaTransform, playAreaTransform);
            FollowTransform(headset, true, headsetTransform, headsetTransform, headsetTransform);
            FollowTransform(headsetCamera, true, headsetCameraTransform, headsetCameraTransform, headsetCameraTransform);

            FollowTransform(leftController, true, leftHandTransform, leftHandTransform, leftHandTransform);
            FollowTransform(rightController, true, rightHandTransform, rightHandTransform, rightHandTransform);
        }
    }
}
