/// <summary>
/// Where a VRTKUIItem may open: on the desktop overlay, on the world-space canvas, or either.
/// </summary>
public enum VRTKUIItemLocation
{
    Overlay,
    WorldSpace,
    Either
}
