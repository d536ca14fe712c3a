/*
 * Drives a set of transform tools through a proxy, the voodoo doll, instead of the real object.
 * Initialize points the doll's human at the real transform and initializes every tool on the doll.
 * Activate places and shows the doll, copies this tool's global transform onto it and activates
 * and subscribes every tool; Deactivate reverses this. While one tool is moving, the doll is
 * connected and the other tools are hidden. They reappear when it stops.
 */
using System.Collections.Generic;
using TransformableObjects;
using UnityEngine;

public class TransformTool_Toolset_Voodoo : TransformTool_Base
{
    public List<TransformTool_Base> toolset;
    public VoodooDoll voodooDoll;

    public override void Initialize(Transform transformable)
    {
        voodooDoll.human = transformable;
        this.transformable = transformable;

        foreach (TransformTool_Base tool in toolset)
        {
            // The tools operate on the doll, not on the real transformable.
            tool.Initialize(voodooDoll.doll);
        }
    }

    public override void Activate()
    {
        // The doll shares the transformable's parent while active and returns under this tool on
        // Deactivate.
        voodooDoll.transform.parent = transformable.transform.parent;
        voodooDoll.gameObject.SetActive(true);
        voodooDoll.GetComponent<CustomFollow>().Follow();
        TransformHelpers.CopyGlobalTransform(transform, voodooDoll.doll,true, true, false);

        gameObject.SetActive(true);
        foreach (TransformTool_Base tool in toolset)
        {
            tool.Activate();
            // Subscribed here and removed in Deactivate, so each activation keeps one handler per
            // tool.
            tool.ObjectStartMoving += OnObjectStartMoving;
            tool.ObjectStopMoving += OnObjectStopMoving;
        }
    }

    public override void Deactivate()
    {
        voodooDoll.transform.parent = transform;
        voodooDoll.gameObject.SetActive(false);
        foreach (TransformTool_Base tool in toolset)
        {
            tool.Deactivate();
            tool.ObjectStartMoving -= OnObjectStartMoving;
            tool.ObjectStopMoving -= OnObjectStopMoving;
        }
        gameObject.SetActive(false);
    }

    protected virtual void OnObjectStartMoving(object sender, TransformToolsEventArgs e)
    {
        if(sender is TransformTool_Base startedTool)
        {
            voodooDoll.Connected = true;
            // With a single tool there is nothing else to hide.
            if(toolset.Count > 1)
            {
                foreach(TransformTool_Base tool in toolset)
                {
                    if(tool != startedTool)
                    {
                        tool.gameObject.SetActive(false);
                    }
                }
            }
        }
        // The event is forwarded after the other tools are hidden; on stop it is forwarded before
        // they are shown again.
        OnObjectStartMoving(e);
    }

    protected virtual void OnObjectStopMoving(object sender, TransformToolsEventArgs e)
    {
        OnObjectStopMoving(e);
        if (sender is TransformTool_Base stopedtool)
        {
            voodooDoll.Connected = false;
            if (toolset.Count > 1)
            {
                foreach (TransformTool_Base tool in toolset)
                {
                    if (tool != stopedtool)
                    {
                        tool.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    protected override void Update()
    {
        // Copies this tool's global transform onto the doll every frame, without calling the base
        // Update.
        TransformHelpers.CopyGlobalTransform(transform, voodooDoll.doll, true, true, false);
    }

    /// <summary>
    /// Left empty; the copy in Update is this toolset's only per-frame transform work.
    /// </summary>
    protected override void UpdateMoveObjectTransform()
    {

    }
}
