/*
 * Starts the loader inside the game process. It records the executable path that the loader's
 * paths derive from, titles the console and registers the coroutine driver factory. It then loads
 * the native GameAssembly library and looks up its il2cpp_runtime_invoke export, reporting each
 * stage to HookStatus in order. A missing library or export is recorded, and the run stops early.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using BepInEx.Unity.IL2CPP.Utils.Collections;
using MonoMod.Utils;

namespace BepInEx.Unity.IL2CPP;

/// <summary>
/// The loader's start: the game process calls Run when it loads the loader.
/// </summary>
public static class Preloader
{
    public static void Run(string executablePath)
    {
        Paths.SetExecutablePath(executablePath);
        Console.Title = Branding.ConsoleTitle;
        ManagedEnumeratorDriverFactory.SetFactory(routine => new ManagedEnumeratorDriver(routine));

        HookStatus.MarkInitializing();
        // On Linux this is GameAssembly.so, because LibrarySuffix is "so" there.
        var gameAssemblyPath = Path.Combine(Paths.GameRootPath, $"GameAssembly.{PlatformHelper.LibrarySuffix}");
        if (!NativeLibrary.TryLoad(gameAssemblyPath, out var gameAssembly))
        {
            HookStatus.MarkGameAssemblyMissing($"GameAssembly could not be loaded from {gameAssemblyPath}.");
            return;
        }

        HookStatus.MarkGameAssemblyLoaded();
        if (!NativeLibrary.TryGetExport(gameAssembly, "il2cpp_runtime_invoke", out var runtimeInvoke))
        {
            HookStatus.MarkRuntimeInvokeMissing($"il2cpp_runtime_invoke was not found in {gameAssemblyPath}.");
            return;
        }

        HookStatus.MarkRuntimeInvokeExportFound(runtimeInvoke);
    }
}
