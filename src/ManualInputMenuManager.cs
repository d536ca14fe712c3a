/*
 * Binds a menu of per-axis input fields to one target Transform and relays their edit events.
 * Initialize stores the target and registers every ManualInputMenu_InputField among the children.
 * It then points an orbiting follower at the target and makes the origin visualizer follow it.
 * Each field's ValueChanged and ValueSet are forwarded through this manager's events of the same
 * names, so listeners subscribe once here rather than on each field.
 */
using System.Collections.Generic;
using UnityEngine;

public class ManualInputMenuManager : MonoBehaviour
{
    protected List<ManualInputMenu_InputField> inputFields = new List<ManualInputMenu_InputField>();

    public Transform objectToManipulate;

    public GameObject originVisualizer;

    public event ManualInputMenuEventHandler ValueChanged;
    
    public event ManualInputMenuEventHandler ValueSet;

    public virtual void Initialize(Transform objectToManipulate)
    {
        this.objectToManipulate = objectToManipulate;
        InitializeInputFields();

        SetFollowScript();
        SetOriginVisualizer();
    }

    public virtual void RefreshInputFields()
    {
        foreach (ManualInputMenu_InputField i in inputFields)
        {
            i.UpdateValue();
        }
    }

    virtual protected void InitializeInputFields()
    {
        ManualInputMenu_InputField[] fields = GetComponentsInChildren<ManualInputMenu_InputField>();

        for(int i = 0; i < fields.Length; i++)
        {
            // Fields already registered are skipped. Calling Initialize again therefore neither
            // subscribes them twice nor hands them the new target.
            if(!inputFields.Contains(fields[i]))
            {
                fields[i].Initialize(objectToManipulate);
                fields[i].ValueChanged += new ManualInputMenuEventHandler(InputField_ValueChanged);
                fields[i].ValueSet += new ManualInputMenuEventHandler(InputField_ValueSet);
                inputFields.Add(fields[i]);
            }
        }
    }

    virtual protected void DeinitializeInputFields()
    {
        // Loops over a copy because removing from inputFields inside its own foreach would throw.
        List<ManualInputMenu_InputField> tempList = new List<ManualInputMenu_InputField>(inputFields);

        foreach (ManualInputMenu_InputField f in tempList)
        {
            f.ValueChanged -= new ManualInputMenuEventHandler(InputField_ValueChanged);
            f.ValueSet -= new ManualInputMenuEventHandler(InputField_ValueSet);
            inputFields.Remove(f);
        }
    }

    private void InputField_ValueChanged()
    {
        if (ValueChanged != null)
        {
            ValueChanged();
        }
    }

    private void InputField_ValueSet()
    {
        if (ValueSet != null)
        {
            ValueSet();
        }
    }

    virtual protected void SetFollowScript()
    {
        CustomFollow_Orbital co = gameObject.GetComponentInChildren<CustomFollow_Orbital>();

        if(co != null)
        {
            co.orbitTowards = objectToManipulate.gameObject;
            co.Follow();
        }
    }

    virtual protected void SetOriginVisualizer()
    {
        // Only the visualizer's own GetComponent is searched, not its children, and
        // originVisualizer must be assigned.
        CustomFollow cf = originVisualizer.GetComponent<CustomFollow>();

        if(cf != null)
        {
            cf.gameObjectToFollow = objectToManipulate.gameObject;
        }
    }

    private void OnDestroy()
    {
        objectToManipulate = null;
    }
}
