/// <summary>
/// The value is the component index in a Vector3.
/// </summary>
public enum Axis
{
    X,
    Y,
    Z
}
