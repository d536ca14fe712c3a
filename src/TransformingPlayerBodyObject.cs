/*
 * Tracks which player body views stand on this TransformableObject, and keeps isTransformable off
 * while at least one does.
 */
using System.Collections.Generic;
using UnityEngine;

using TransformableObjects;

public class TransformingPlayerBodyObject : MonoBehaviour
{
    protected TransformableObject transformableObject;

    protected List<TransformingPlayerBodyView> standingPlayers = new List<TransformingPlayerBodyView>();

    private void Awake()
    {
        transformableObject = gameObject.GetComponent<TransformableObject>();
    }

    public virtual void AddStandingPlayer(TransformingPlayerBodyView player)
    {
        // A player already listed is not added twice, so repeated start events count once.
        if (!standingPlayers.Contains(player))
        {
            standingPlayers.Add(player);
            transformableObject.isTransformable = false;
        }
    }

    public virtual void RemoveStandingPlayer(TransformingPlayerBodyView player)
    {
        if(standingPlayers.Contains(player))
        {
            standingPlayers.Remove(player);
            // Re-enabled only when the list empties, so with two players standing, one leaving
            // keeps it off.
            transformableObject.isTransformable = standingPlayers.Count == 0;
        }
    }
}
