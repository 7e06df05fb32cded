/*
 * Runs the example host as a child dotnet process against a temporary game folder and reads the
 * state file the preloader leaves there. The first run has no GameAssembly.so and must end in the
 * missing-library state. After a library is copied beside the game executable, the second run must
 * find the il2cpp_runtime_invoke export.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using Xunit;

namespace BepInEx.Tests;

public class StartTests
{
    [Fact]
    public void StartRecordsWhetherGameAssemblyAndRuntimeInvokeAreThere()
    {
        var gameRoot = Directory.CreateTempSubdirectory().FullName;

        var (state, output) = RunHost(gameRoot);
        Assert.Equal("game-assembly-missing", state.GetProperty("status").GetString());
        Assert.True(state.GetProperty("failed").GetBoolean());
        Assert.Contains("Modstoke Loader (development) by SolmeRel", output);
        // The example's own dispatcher hands the event to both listeners, in order.
        Assert.Contains("[first] loader started\n[second] loader started", output);

        File.Copy(Path.Combine(AppContext.BaseDirectory, "GameAssembly.so"), Path.Combine(gameRoot, "GameAssembly.so"));
        (state, _) = RunHost(gameRoot);
        Assert.Equal("runtime-invoke-found", state.GetProperty("status").GetString());
        // A found export is a nonzero pointer, so "0x0" would mean no real address was recorded.
        Assert.NotEqual("0x0", state.GetProperty("runtimeInvokePointer").GetString());
    }

    private static (JsonElement State, string Output) RunHost(string gameRoot)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        // Empty counts as unset: with no manifest either, the loader shows its development version.
        start.Environment["SOLMEREL_LOADER_VERSION"] = "";
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        start.ArgumentList.Add(Path.Combine(gameRoot, "Game.x86_64"));
        using var host = Process.Start(start);
        // The output is read to the end before waiting, so a full pipe cannot stall the child.
        var output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        // A zero exit code holds even in the failure case, because Run returns instead of
        // throwing.
        Assert.Equal(0, host.ExitCode);
        var statePath = Path.Combine(gameRoot, "BepInEx", "plugins", "OpenACAILoader", "openacai-il2cpp-hook-state.json");
        return (JsonDocument.Parse(File.ReadAllText(statePath)).RootElement, output);
    }
}
