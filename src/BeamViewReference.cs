/*
 * Holds a BeamView reference on another object, set by InteractionPointerView.
 */
using UnityEngine;
using BeamNetworking;

public class BeamViewReference : MonoBehaviour
{
    public BeamView beamView;
}
