/*
 * Converts between GameObjects and string IDs. Objects with a BeamView, directly or through a
 * BeamViewReference, get their numeric view ID. Other objects get the result of
 * SharedMethods.GetPath. Lookup parses the string as an int for BeamView.Find and otherwise falls
 * back to GameObject.Find.
 */
using BeamNetworking;
using UnityEngine;


public static class NetworkUtilities
{
    public static BeamView FindPV(string id)
    {
        // Example: "1001" looks up view 1001, while a non-numeric string returns null.
        if (int.TryParse(id, out int result))
        {
            return BeamView.Find(result);
        }

        return null;
    }

    public static GameObject GetObjectFromID(string id)
    {
        if (int.TryParse(id, out int result))
        {
            return BeamView.Find(result)?.gameObject;
        }

        return GameObject.Find(id)?.gameObject;
    }

    public static string GetID(GameObject gameObject)
    {
        var pv = GetBeamView(gameObject);
        if (pv != null)
        {
            return pv.ViewID.ToString();
        }

        return SharedMethods.GetPath(gameObject);
    }

    public static BeamView GetBeamView(GameObject gameObject)
    {
        // A BeamView on the object itself is preferred over one reached through a reference.
        var pv = gameObject.GetComponent<BeamView>();
        if (pv == null)
        {
            var reference = gameObject.GetComponent<BeamViewReference>();
            if (reference != null)
            {
                pv = reference.beamView;
            }
        }

        return pv;
    }
}
