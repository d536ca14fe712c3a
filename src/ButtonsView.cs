/*
 * Relays UI button clicks to other clients. A local click sends the button's transform path by
 * RPC, and receivers find the button under this transform and invoke its onClick.
 */
using UnityEngine;
using UnityEngine.UI;
using BeamNetworking;
using NetBase;

[RequireComponent(typeof(BeamView))]
public class ButtonsView : CanvasListener
{
    protected BeamView beamView;
    protected bool networkCall = false;

    protected virtual void Awake()
    {
        if(beamView == null)
        {
            beamView = GetComponent<BeamView>();
        }
    }

    public override void ButtonClicked(Button button)
    {
        // Base
        base.ButtonClicked(button);

        // Network
        if (!networkCall)
        {
            // Create path
            string path = SharedMethods.GetPathTo(transform, button.transform);

            // Send to network
            beamView.RPC("RPC_NetworkCanvas_ButtonClicked", RpcTarget.Others, path);
        }
        // Reset after every click so only the click that follows an incoming RPC skips re-sending.
        networkCall = false;
    }

    [BeamRPC]
    void RPC_NetworkCanvas_ButtonClicked(string path)
    {
        networkCall = true;

        // Invoke button clicked
        transform.Find(path).GetComponent<Button>().onClick.Invoke();
    }
}
