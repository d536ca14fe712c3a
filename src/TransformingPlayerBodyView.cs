/*
 * Relays standing on transformable ground between clients. The view this client owns listens to
 * the local TransformingPlayerBodyPhysics, updates the ground's TransformingPlayerBodyObject and
 * sends the ground's view ID to the others. Each other client's copy of the view registers itself
 * on the matching object, so all clients count the same players.
 */
using UnityEngine;

using TransformableObjects;
using BeamNetworking;

public class TransformingPlayerBodyView : MonoBehaviourBeam
{
    protected TransformingPlayerBodyPhysics localPlayerBodyPhysics;

    private void OnEnable()
    {
        // Only the local player's view listens; remote copies act only through the RPCs.
        if(beamView.IsMine)
        {
            // A component found earlier is reused; otherwise one is searched for, including on
            // inactive objects.
            localPlayerBodyPhysics = localPlayerBodyPhysics == null ? VRTK.VRTK_SharedMethods.FindEvenInactiveComponent<TransformingPlayerBodyPhysics>() : localPlayerBodyPhysics;
            Listen(true);
        }
    }

    private void OnDisable()
    {
        // Views that never found the physics component have nothing to detach.
        if(localPlayerBodyPhysics != null)
        {
            Listen(false);
        }
    }

    protected virtual void Listen(bool listen)
    {
        if (localPlayerBodyPhysics == null)
        {
            return;
        }

        if(listen)
        {
            localPlayerBodyPhysics.StartStandingOnTransformableGround += LocalPlayerBodyPhysics_StartStandingOnTransformableGround;
            localPlayerBodyPhysics.StopStandingOnTransformableGround += LocalPlayerBodyPhysics_StopStandingOnTransformableGround;
        }
        else
        {
            localPlayerBodyPhysics.StartStandingOnTransformableGround -= LocalPlayerBodyPhysics_StartStandingOnTransformableGround;
            localPlayerBodyPhysics.StopStandingOnTransformableGround -= LocalPlayerBodyPhysics_StopStandingOnTransformableGround;
        }
    }

    private void LocalPlayerBodyPhysics_StartStandingOnTransformableGround(object sender, VRTK.BodyPhysicsEventArgs e)
    {
        // player holds the TransformingPlayerBodyObject on the ground target; targets without one
        // are ignored.
        var player = e.target.GetComponent<TransformingPlayerBodyObject>();

        if(player != null)
        {
            player.AddStandingPlayer(this);
            // The ground must also carry a BeamView, whose ID lets receivers find the same object.
            beamView.RPC("RPC_StartStandingOnTransformableGround", RpcTarget.Others, player.GetComponent<BeamView>().ViewID);
        }
    }

    private void LocalPlayerBodyPhysics_StopStandingOnTransformableGround(object sender, VRTK.BodyPhysicsEventArgs e)
    {
        var player = e.target.GetComponent<TransformingPlayerBodyObject>();

        if (player != null)
        {
            player.RemoveStandingPlayer(this);
            beamView.RPC("RPC_StopStandingOnTransformableGround", RpcTarget.Others, player.GetComponent<BeamView>().ViewID);
        }
    }

    [BeamRPC]
    protected virtual void RPC_StartStandingOnTransformableGround(int toID)
    {
        // Receivers resolve the ID to their own copy of the ground and add this remote view as the
        // standing player.
        var player = BeamView.Find(toID).GetComponent<TransformingPlayerBodyObject>();

        if (player != null)
        {
            player.AddStandingPlayer(this);
        }
    }

    [BeamRPC]
    protected virtual void RPC_StopStandingOnTransformableGround(int toID)
    {
        var player = BeamView.Find(toID).GetComponent<TransformingPlayerBodyObject>();
        
        if (player != null)
        {
            player.RemoveStandingPlayer(this);
        }
    }
}
