/// <summary>
/// The radial menu that the menu prefab carries; RadialMenuManager finds it by this type.
/// </summary>
public class RadialMenu : VRTK.VRTK_RadialMenu
{
}

/// <summary>
/// One menu that RadialMenuManager builds, named so buttons can be added to it by name.
/// </summary>
[System.Serializable]
public class RadialMenuObject
{
    public string menuName;
}

public delegate void RadialMenuManagerEventHandler(object sender);
