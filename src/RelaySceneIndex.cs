/*
 * Build indices for the launcher scene and for the workspace scene that NetworkLauncher opens
 * after joining a room.
 */
using UnityEngine;

public class RelaySceneIndex
{
    public const int LAUNCHER = 0;
    public const int WORKSPACE = 1;
}
