/*
 * Shares a drone's control state across the network. The drone's local ControlTaken and
 * ControlReleased events send buffered RPCs to every peer with the local player's actor number.
 * When control is taken, this peer takes ownership of the view first. The RPC handlers set the
 * drone's controlling flag, record the controller and tint the indicators with that player's
 * "tshirtColor" property, or reset them to white on release.
 */
using UnityEngine;
using BeamNetworking;

public class NetworkRelayDrone : MonoBehaviourBeam
{
    public RelayDrone drone;

    /// <summary>
    /// Actor number of the controlling player, or -1 while nobody has control.
    /// </summary>
    public int controller = -1;

    private void OnEnable()
    {
        drone.ControlTaken += OnControlTaken;
        drone.ControlReleased += OnControlReleased;
    }

    private void OnDisable()
    {
        drone.ControlTaken -= OnControlTaken;
        drone.ControlReleased -= OnControlReleased;
    }

    private void OnControlTaken()
    {
        if(!beamView.IsMine)
        {
            beamView.TransferOwnership(BeamNetwork.LocalPlayer);
        }

        // The target includes this peer, so the handler below also runs here and replaces the red
        // indicator set by RelayDrone.TakeControl with the player's colour.
        beamView.RPC("RPC_OnControlTaken", RpcTarget.AllBuffered, BeamNetwork.LocalPlayer.ActorNumber);
    }

    private void OnControlReleased()
    {
        beamView.RPC("RPC_OnControlReleased", RpcTarget.AllBuffered, BeamNetwork.LocalPlayer.ActorNumber);
    }

    [BeamRPC]
    private void RPC_OnControlTaken(int controller)
    {
        drone.controlling = true;
        this.controller = controller;

        // The cast assumes the property holds a float array, which ToColor turns into the
        // indicator colour.
        Color controllerColor = ((float[])BeamNetwork.CurrentRoom.GetPlayer(controller).CustomProperties["tshirtColor"]).ToColor();
        drone.droneControllingIndicator.SetColorRecursive(controllerColor);
        drone.onScreenControllingIndicator.color = controllerColor;
        drone.onScreenControllingIndicator.gameObject.SetActive(true);
    }

    [BeamRPC]
    private void RPC_OnControlReleased(int controller)
    {
        drone.controlling = false;
        this.controller = -1;

        drone.droneControllingIndicator.SetColorRecursive(Color.white);
        drone.onScreenControllingIndicator.gameObject.SetActive(false);
    }
}
