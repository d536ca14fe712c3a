using System;
using System.Collections;
using BeamNetworking;
using NetBase;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class NetworkStateTests : EngineTest
{
    readonly RemotePlayer remote = new RemotePlayer("Remote");

    // The local client and the remote in one room; with remoteFirst the remote creates it, runs it, then the local client joins.
    void Room(Action remoteFirst = null)
    {
        RelayServer.Start("127.0.0.1", 1300);
        remote.Connect("127.0.0.1", 1300);
        if (remoteFirst != null) { remote.CreateRoom("R"); remoteFirst(); }
        BeamNetwork.ConnectToMaster("127.0.0.1", 1300);
        Engine.Step();
        if (remoteFirst == null) BeamNetwork.CreateRoom("R"); else BeamNetwork.JoinRoom("R");
        Engine.Step();
        if (remoteFirst == null) { remote.JoinRoom("R"); Engine.Step(); }
    }

    static GameObject Prefab(string name, Action<GameObject> build)
    {
        GameObject p = Engine.CreatePrefab(name);
        p.AddComponent<BeamView>();
        build(p);
        Resources.Register(name, p);
        return p;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var c = new GameObject(name);
        c.transform.SetParent(parent.transform);
        return c;
    }

    GameObject Spawn(string prefab) => BeamNetwork.Instantiate(prefab, Vector3.zero, Quaternion.identity);

    GameObject RemoteSpawn(string prefab)
    {
        int[] ids = remote.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        Engine.Step();
        return BeamView.Find(ids[0]).gameObject;
    }

    // The remote publishes a state as src/'s views do, with itself as sender unless pairs say otherwise.
    void Publish(string key, params object[] pairs)
    {
        var content = new Hashtable { { "sender", remote.ActorNumber } };
        for (int i = 0; i < pairs.Length; i += 2) content[pairs[i]] = pairs[i + 1];
        remote.SetRoomProperties(new Hashtable { { key, content } });
        Engine.Run(2);
    }

    Hashtable Published(string key) => (Hashtable)remote.RoomProperties[key];

    static string Key(string id, GameObject go) => id + "_" + go.GetComponent<BeamView>().ViewID;

    [Fact]
    public void ActiveViewSharesTheOwnersActiveState()
    {
        Room();
        Prefab("P", p => p.AddComponent<ActiveView>());
        GameObject mine = Spawn("P");
        mine.SetActive(false);
        Assert.Equal(false, Published(Key("actv", mine))["act"]);

        GameObject theirs = RemoteSpawn("P");
        Publish(Key("actv", theirs), "act", false);
        Assert.False(theirs.activeSelf);
        Publish(Key("actv", theirs), "act", true);
        Assert.True(theirs.activeSelf);
        // Mine sent twice, the remote twice: the non-owner's enable and disable sent nothing.
        Assert.Equal(4, remote.RoomPropertyUpdates.Count);
    }

    [Fact]
    public void ActiveViewIgnoresItsOwnSenderAndServesLateJoiners()
    {
        Prefab("P", p => p.AddComponent<ActiveView>());
        Room(() => { remote.Instantiate("P", Vector3.zero, Quaternion.identity); Publish("actv_1001", "act", false); });
        GameObject theirs = BeamView.Find(1001).gameObject;
        Assert.False(theirs.activeSelf);

        Publish("actv_1001", "sender", BeamNetwork.LocalPlayer.ActorNumber, "act", true);
        Assert.False(theirs.activeSelf);
    }
    [Fact]
    public void MonoActiveViewDrivesEachLinksNetworkComponent()
    {
        Room();
        Prefab("M", p =>
        {
            var v = p.AddComponent<MonoActiveView>();
            for (int i = 0; i < 2; i++) v.monos.Add(new MonoActiveViewLink { local = p.AddComponent<EventTrigger>(), network = p.AddComponent<EventTrigger>() });
        });
        MonoActiveView mine = Spawn("M").GetComponent<MonoActiveView>();
        Engine.Step();
        mine.monos[1].local.enabled = false;
        Engine.Step();
        // One update per link at the start, then one for the changed link, by its index.
        Assert.Equal(3, remote.RoomPropertyUpdates.Count);
        Assert.Equal(1, Published(Key("mactv", mine.gameObject))["mono"]);
        Assert.Equal(false, Published(Key("mactv", mine.gameObject))["mact"]);

        MonoActiveView theirs = RemoteSpawn("M").GetComponent<MonoActiveView>();
        Publish(Key("mactv", theirs.gameObject), "mono", 1, "mact", false);
        Assert.True(theirs.monos[0].network.enabled);
        Assert.False(theirs.monos[1].network.enabled);
        Assert.True(theirs.monos[1].local.enabled);
    }

    [Fact]
    public void ComponentsEnabledViewPushesTheOwnersFlags()
    {
        Room();
        Prefab("C", p => p.AddComponent<ComponentsEnabledView>().trackedComponents.AddRange(new MonoBehaviour[] { p.AddComponent<EventTrigger>(), p.AddComponent<EventTrigger>() }));
        var mine = Spawn("C").GetComponent<ComponentsEnabledView>();
        Engine.Run(2);
        mine.trackedComponents[0].enabled = false;
        Engine.Run(2);
        // Sent on Awake and on the change only.
        Assert.Equal(2, remote.RoomPropertyUpdates.Count);
        Assert.Equal(new[] { false, true }, Published(Key("cev", mine.gameObject))["ena"]);

        // Nothing received yet: nothing applied, nothing thrown.
        var theirs = RemoteSpawn("C").GetComponent<ComponentsEnabledView>();
        Engine.Run(2);
        Assert.False(Logged("Error"));
        Assert.True(theirs.trackedComponents[0].enabled);

        Publish(Key("cev", theirs.gameObject), "ena", new[] { false, true });
        Assert.False(theirs.trackedComponents[0].enabled);
        // Kept applied until the components match.
        theirs.trackedComponents[0].enabled = true;
        Engine.Step();
        Assert.False(theirs.trackedComponents[0].enabled);
        Assert.Equal(3, remote.RoomPropertyUpdates.Count);
    }
}
