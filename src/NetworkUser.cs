/*
 * Network-spawned user: on Awake it becomes localUserInstance if its BeamView belongs to this
 * client, and it renames its GameObject to the owner's nickname, which NetworkLauncher sets from
 * userID.
 */
using BeamNetworking;
using UnityEngine;

public class NetworkUser : MonoBehaviourBeam
{
    public static NetworkUser localUserInstance;

    public BeamView BeamView
    {
        get { return beamView; }
    }

    public Player Player
    {
        get { return beamView.Owner; }
    }

    protected virtual void Awake()
    {
        if (beamView.IsMine)
        {
            localUserInstance = this;
        }

        gameObject.name = beamView.Owner.NickName;
    }
}
