using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LauncherTests : EngineTest
{
    [Fact]
    public void LocalSessionLoadsTheWorkspaceWithTheLocalUser()
    {
        RelayScenes.Start();
        Engine.Run(2);

        RelayScenes.Press("/Launcher/StartPage/LocalSessionButton");
        Engine.RunSeconds(1f);

        Assert.Equal(RelaySceneIndex.WORKSPACE, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal("Local User", NetworkUser.localUserInstance.name);
    }
}
