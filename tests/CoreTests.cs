/*
 * Tests the branding strings and platform checks that the loader reads from Paths, files and the
 * environment. The version test moves through three sources in order. With nothing set, it shows
 * the development name; a manifest under the plugins folder then supplies the loader version; and
 * an environment variable overrides the manifest.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using MonoMod.Utils;
using Xunit;

namespace BepInEx.Tests;

public class CoreTests
{
    private const string VersionVariable = "SOLMEREL_LOADER_VERSION";

    [Fact]
    public void LoaderVersionComesFromTheEnvironmentThenTheManifestThenDevelopment()
    {
        // A fresh temporary folder has no manifest, so the development name appears.
        Paths.SetExecutablePath(Path.Combine(Directory.CreateTempSubdirectory().FullName, "Game.exe"));
        Assert.Equal("Modstoke Loader (development) by SolmeRel", Branding.LoaderDisplayName);

        var manifestDirectory = Path.Combine(Paths.BepInExRootPath, "plugins", "SolmeRelLoader");
        Directory.CreateDirectory(manifestDirectory);
        // Only the nested loader.version is used, and the top-level 9.9.9 is ignored.
        File.WriteAllText(
            Path.Combine(manifestDirectory, "solmerel-loader.manifest.json"),
            "{\"loader\": {\"version\": \"1.2.3\"}, \"version\": \"9.9.9\"}");
        Assert.Equal("Modstoke Loader v1.2.3 by SolmeRel", Branding.LoaderDisplayName);

        try
        {
            Environment.SetEnvironmentVariable(VersionVariable, "4.5.6");
            Assert.Equal("4.5.6", Branding.LoaderVersion);
        }
        finally
        {
            // Cleared in finally because the variable is process-wide and would otherwise leak
            // into later tests.
            Environment.SetEnvironmentVariable(VersionVariable, null);
        }
    }

    [Fact]
    public void ConsoleTitleEndsWithTheProcessAndRuntimeVersionDropsBuildMetadata()
    {
        Paths.SetExecutablePath(Path.Combine(Path.GetTempPath(), "Game.exe"));
        Assert.EndsWith(" - Game", Branding.ConsoleTitle);
        Assert.Equal("6.0.0-pre.1", Branding.BepInExRuntimeVersion);
    }

    [Fact]
    public void PlatformHelperDescribesThisLinuxProcess()
    {
        Assert.True(PlatformHelper.Is(Platform.Linux));
        Assert.True(PlatformHelper.Is(Platform.Unix));
        Assert.Equal(Environment.Is64BitProcess, PlatformHelper.Is(Platform.Bits64));
        Assert.Equal(
            RuntimeInformation.ProcessArchitecture is Architecture.Arm or Architecture.Arm64,
            PlatformHelper.Is(Platform.ARM));
        Assert.Equal("so", PlatformHelper.LibrarySuffix);
    }
}
