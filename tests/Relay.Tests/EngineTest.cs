using System;
using BeamNetworking;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test starts from an empty engine, no relay and a fresh local client.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        Engine.Reset();
        BeamNetwork.Reset();
        RelayServer.StopAll();
        Engine.EchoLogs = false;
    }

    public virtual void Dispose()
    {
    }

    protected static bool Logged(string part)
    {
        return Engine.Logs.Exists(l => l.Contains(part));
    }
}
