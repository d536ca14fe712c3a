/*
 * Beam-networked canvas with a pointer-blocker reference; owner changes are ignored.
 */
using UnityEngine;
using BeamNetworking;

public class CanvasView : MonoBehaviourBeam, IOnBeamViewOwnerChange
{
    public GameObject pointerBlocker;

    public void OnOwnerChange(Player newOwner, Player previousOwner)
    {
    }
}
