/*
 * Provides the system part of a desktop player SDK for VRTK. It reports neither desktop display
 * nor low-resource rendering, and it ignores reprojection requests.
 */
namespace VRTK
{
    using UnityEngine;

    [SDK_Description("DesktopPlayer (Standalone)", identifiers: new[] { "Standalone" })]
    public class SDK_DesktopPlayerSystem : SDK_BaseSystem
    {
        public override bool IsDisplayOnDesktop()
        {
            return(false);
        }

        public override bool ShouldAppRenderWithLowResources()
        {
            return(false);
        }

        public override void ForceInterleavedReprojectionOn(bool force)
        {
        }
    }
}
