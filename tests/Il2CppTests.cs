/*
 * Exercises two process-wide registries on the IL2CPP side. The first is HookStatus, which
 * rewrites a JSON state file under the plugins folder on each transition; the second is the
 * coroutine driver factory. Each registry is walked through its states within a single test
 * method, since its state carries over and cannot be reset between cases.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.Json;
using BepInEx.Unity.IL2CPP;
using BepInEx.Unity.IL2CPP.Utils.Collections;
using Xunit;

// HookStatus, the coroutine factory, Paths and the environment are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BepInEx.Tests;

public class Il2CppTests
{
    // HookStatus is process-wide and its writer registers once, so its cases run in this order.
    [Fact]
    public void EveryTransitionRewritesTheStateFileUntilAWriterReplacesIt()
    {
        Paths.SetExecutablePath(Path.Combine(Directory.CreateTempSubdirectory().FullName, "Game.exe"));
        // The file sits in the state folder beneath PluginPath, so SetExecutablePath must run
        // first.
        var statePath = Path.Combine(Paths.PluginPath, HookStatus.StateDirectoryName, HookStatus.StateFileName);
        JsonElement State() => JsonDocument.Parse(File.ReadAllText(statePath)).RootElement;

        HookStatus.MarkInitializing();
        Assert.Equal("initializing", State().GetProperty("status").GetString());
        HookStatus.MarkGameAssemblyLoaded();
        Assert.True(State().GetProperty("gameAssemblyLoaded").GetBoolean());
        HookStatus.MarkRuntimeInvokeExportFound(new IntPtr(0x1a2b));
        Assert.Equal("runtime-invoke-found", State().GetProperty("status").GetString());
        // The pointer is written as 0x followed by upper-case hex, so 0x1a2b becomes "0x1A2B".
        Assert.Equal("0x1A2B", State().GetProperty("runtimeInvokePointer").GetString());

        HookStatus.RecordProviderProbe("Dobby", false);
        HookStatus.RecordProviderProbe("dobby", true);
        HookStatus.RecordProviderProbe(" ", true);
        // The three probes leave one entry set to true. So names that differ only in case share an
        // entry, and the blank name adds none.
        var provider = Assert.Single(State().GetProperty("providerAvailability").EnumerateObject());
        Assert.True(provider.Value.GetBoolean());

        HookStatus.MarkRuntimeInvokePatchFailed(new Exception("patch broke"));
        HookStatus.MarkRuntimeInvokeUnpatched();
        HookStatus.MarkRuntimeInvokeCleanupFailed(new Exception("cleanup broke"));
        // Failure sticks: after the patch failure, the later unpatched mark still leaves the
        // status failed, and lastError keeps both messages in order.
        Assert.Equal("failed", State().GetProperty("status").GetString());
        Assert.True(State().GetProperty("failed").GetBoolean());
        Assert.Matches("(?s)patch broke.*cleanup broke", State().GetProperty("lastError").GetString());

        object written = null;
        Action<object> writer = state => written = state;
        HookStatus.RegisterStateWriter(writer);
        // Registering the same writer again is accepted; only a different writer throws.
        HookStatus.RegisterStateWriter(writer);
        Assert.Throws<InvalidOperationException>(() => HookStatus.RegisterStateWriter(_ => { }));
        var fileBefore = File.ReadAllText(statePath);
        HookStatus.MarkChainloaderExecuted();
        Assert.Contains("\"Status\":\"loaded\"", JsonSerializer.Serialize(written));
        // Once a writer is registered, transitions go to it and the file stays as it was.
        Assert.Equal(fileBefore, File.ReadAllText(statePath));
    }

    // The factory is process-wide and registers once, so its cases run in this order.
    [Fact]
    public void OneFactoryRegistersAndItsDriverStepsARoutine()
    {
        var first = new Il2CppSystem.Object();
        var second = new Il2CppSystem.Object();
        // Before any factory is set, Create returns null.
        Assert.Null(ManagedEnumeratorDriverFactory.Create(new[] { first }.GetEnumerator()));

        Func<IEnumerator, IManagedEnumeratorDriver> factory =
            routine => routine is null ? null : new ManagedEnumeratorDriver(routine);
        ManagedEnumeratorDriverFactory.SetFactory(factory);
        var driver = ManagedEnumeratorDriverFactory.Create(new[] { first, second }.GetEnumerator());
        Assert.True(driver.MoveNext());
        Assert.Same(first, driver.Current);
        Assert.True(driver.MoveNext());
        Assert.Same(second, driver.Current);
        Assert.False(driver.MoveNext());

        // Setting the same factory again is allowed, but a different one throws.
        ManagedEnumeratorDriverFactory.SetFactory(factory);
        Assert.Throws<InvalidOperationException>(
            () => ManagedEnumeratorDriverFactory.SetFactory(routine => new ManagedEnumeratorDriver(routine)));
        // Create throws on a null routine once a factory is set, unlike the null it returns when
        // none is set.
        Assert.Throws<InvalidOperationException>(() => ManagedEnumeratorDriverFactory.Create(null));
    }
}
