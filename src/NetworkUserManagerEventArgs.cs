/// <summary>
/// Names the user that NetworkUserManager created or destroyed.
/// </summary>
public class NetworkUserManagerEventArgs
{
    public NetworkUser user;
}

public delegate void NetworkUserManagerEventHandler(NetworkUserManagerEventArgs e);
