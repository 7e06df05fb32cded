/*
 * Keeps a process-wide record of how far IL2CPP runtime-invoke hooking and chainloader startup
 * have progressed, and persists a snapshot after every change. Each public Mark or Record method
 * funnels its field assignments through Update, which takes SyncRoot, applies the change and
 * immediately writes the new state. The snapshot goes to a registered state writer if one exists.
 * Otherwise it is serialized as camel-case JSON into a state file under the plugins directory.
 * Failures set a sticky _failed flag, and later cleanup calls read it to add to the failure detail
 * instead of overwriting it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace BepInEx.Unity.IL2CPP;

public static class HookStatus
{
    public const string StateDirectoryName = "OpenACAILoader";
    public const string StateFileName = "openacai-il2cpp-hook-state.json";

    /// <summary>
    /// Guards every state field and the writer registration. Update and RegisterStateWriter hold it
    /// for both the change and the write, which is why CreateStateNoLock takes no lock of its own.
    /// </summary>
    private static readonly object SyncRoot = new();
    /// <summary>
    /// Keyed case-insensitively, so probes for "x" and "X" update one entry, and a repeated probe
    /// overwrites the earlier result.
    /// </summary>
    private static readonly Dictionary<string, bool> ProviderAvailability = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// When set, this writer replaces the JSON file output entirely, and only one writer can be
    /// registered.
    /// </summary>
    private static Action<object> _stateWriter;
    private static string _status = "pending";
    private static string _detail = "IL2CPP hook status has not been initialized.";
    private static string _selectedProvider;
    private static string _detourProviderMode;
    private static string _runtimeInvokePointer;
    private static string _lastError;
    private static bool _gameAssemblyLoaded;
    private static bool _runtimeInvokeExportFound;
    private static bool _runtimeInvokePatched;
    private static bool _chainloaderExecutionStarted;
    private static bool _chainloaderExecuted;
    private static bool _hookDisposed;
    /// <summary>
    /// Set by MarkFailed and MarkRuntimeInvokeMissing and cleared only by MarkInitializing,
    /// MarkRuntimeInvokePatched and MarkChainloaderExecuted; the unpatch and cleanup-failure paths
    /// check it before touching status.
    /// </summary>
    private static bool _failed;

    public static void MarkInitializing()
    {
        Update(() =>
        {
            _status = "initializing";
            _detail = "BepInEx IL2CPP chainloader is preparing the runtime invoke detour.";
            _failed = false;
            _lastError = null;
        });
    }

    public static void MarkGameAssemblyLoaded()
    {
        Update(() =>
        {
            _gameAssemblyLoaded = true;
            _status = "game-assembly-loaded";
            _detail = "GameAssembly was loaded and is ready for il2cpp_runtime_invoke lookup.";
        });
    }

    public static void MarkGameAssemblyMissing(string detail)
    {
        MarkFailed("game-assembly-missing", detail);
    }

    /// <summary>
    /// Unlike MarkFailed, this also records that GameAssembly was loaded and resets the export and
    /// patch flags, so the snapshot places the failure in the export lookup.
    /// </summary>
    public static void MarkRuntimeInvokeMissing(string detail)
    {
        Update(() =>
        {
            _gameAssemblyLoaded = true;
            _runtimeInvokeExportFound = false;
            _runtimeInvokePatched = false;
            _status = "failed";
            _detail = detail;
            _failed = true;
            _lastError = detail;
        });
    }

    public static void MarkRuntimeInvokeExportFound(IntPtr runtimeInvokePtr)
    {
        Update(() =>
        {
            _runtimeInvokeExportFound = true;
            _runtimeInvokePointer = FormatPointer(runtimeInvokePtr);
            _status = "runtime-invoke-found";
            _detail = "il2cpp_runtime_invoke was found and is ready for native detour setup.";
        });
    }

    public static void RecordProviderProbe(string provider, bool available)
    {
        // Blank provider names return without locking or writing anything.
        if (string.IsNullOrWhiteSpace(provider))
        {
            return;
        }

        Update(() =>
        {
            // A probe only changes the availability map and the detail text, and _status keeps its
            // previous value.
            ProviderAvailability[provider] = available;
            _detail = available
                ? $"{provider} native detour provider is available."
                : $"{provider} native detour provider is unavailable.";
        });
    }

    public static void RecordProviderSelected(string provider, string mode)
    {
        Update(() =>
        {
            _selectedProvider = provider;
            _detourProviderMode = mode;
            _status = "provider-selected";
            // With provider "A" and mode "m" the detail reads "A native detour provider selected
            // in m mode."; with a blank mode the sentence ends right after "selected".
            _detail = $"{provider} native detour provider selected" +
                      (string.IsNullOrWhiteSpace(mode) ? "." : $" in {mode} mode.");
        });
    }

    public static void MarkRuntimeInvokePatched(IntPtr runtimeInvokePtr)
    {
        Update(() =>
        {
            _runtimeInvokeExportFound = true;
            _runtimeInvokePatched = true;
            _runtimeInvokePointer = FormatPointer(runtimeInvokePtr);
            _status = "ready";
            _detail = "il2cpp_runtime_invoke was patched successfully. Waiting for Unity scene activation to run plugins.";
            // A successful patch clears any earlier failure, so a previously failed step no longer
            // marks the run as failed.
            _failed = false;
            _lastError = null;
        });
    }

    public static void MarkRuntimeInvokePatchFailed(Exception exception)
    {
        MarkFailed(
            "failed",
            "Unable to patch il2cpp_runtime_invoke. IL2CPP plugin loading is disabled for this run.",
            exception);
    }

    public static void MarkChainloaderExecuting(string methodName)
    {
        Update(() =>
        {
            _chainloaderExecutionStarted = true;
            _status = "chainloader-executing";
            _detail = $"Unity method {(string.IsNullOrWhiteSpace(methodName) ? "<unknown>" : methodName)} triggered IL2CPP chainloader execution.";
        });
    }

    public static void MarkChainloaderExecuted()
    {
        Update(() =>
        {
            _chainloaderExecutionStarted = true;
            _chainloaderExecuted = true;
            _status = "loaded";
            _detail = "BepInEx IL2CPP chainloader executed successfully.";
            _failed = false;
            _lastError = null;
        });
    }

    public static void MarkChainloaderFailed(Exception exception)
    {
        MarkFailed(
            "failed",
            "Unable to execute IL2CPP chainloader.",
            exception);
    }

    public static void MarkRuntimeInvokeUnpatched()
    {
        Update(() =>
        {
            _hookDisposed = true;
            // After a failure, status and last error stay as they were and only a note is added to
            // the detail. Otherwise the status becomes "loaded" if the chainloader finished, else
            // "warning".
            if (_failed)
            {
                _detail += " Runtime invoke detour was released during failure cleanup.";
                return;
            }

            _status = _chainloaderExecuted ? "loaded" : "warning";
            _detail = _chainloaderExecuted
                ? "Runtime invoke detour was released after chainloader execution."
                : "Runtime invoke detour was released before the chainloader reported successful execution.";
        });
    }

    public static void MarkRuntimeInvokeCleanupFailed(Exception exception)
    {
        Update(() =>
        {
            // On an earlier failure the status is left alone and the cleanup exception is added to
            // _lastError after a newline, so the original error text stays first.
            if (_failed)
            {
                _detail += " Runtime invoke detour cleanup also failed.";
                _lastError = $"{_lastError}{Environment.NewLine}{exception}";
                return;
            }

            _status = "warning";
            _detail = "Runtime invoke detour cleanup failed after startup.";
            _lastError = exception?.ToString();
        });
    }

    private static void MarkFailed(string status, string detail, Exception exception = null)
    {
        Update(() =>
        {
            // A blank status falls back to "failed", and with no exception the detail text doubles
            // as _lastError.
            _status = string.IsNullOrWhiteSpace(status) ? "failed" : status;
            _detail = detail;
            _failed = true;
            _lastError = exception?.ToString() ?? detail;
        });
    }

    private static void Update(Action update)
    {
        // The change and the write happen under one lock, so each persisted snapshot reflects one
        // complete update and concurrent callers cannot interleave partial changes; a null update
        // still rewrites the current state.
        lock (SyncRoot)
        {
            update?.Invoke();
            WriteNoThrow();
        }
    }

    internal static void RegisterStateWriter(Action<object> writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        lock (SyncRoot)
        {
            // Registering the same delegate again does nothing, while a different delegate after
            // one is set throws.
            if (ReferenceEquals(_stateWriter, writer))
            {
                return;
            }

            if (_stateWriter is not null)
            {
                throw new InvalidOperationException(
                    "A native hook status writer is already registered.");
            }

            _stateWriter = writer;
            // The current state is pushed at registration, so the writer starts with everything
            // recorded before it existed.
            WriteNoThrow();
        }
    }

    /// <summary>
    /// Must run with SyncRoot held, since it reads the state fields without locking.
    /// </summary>
    private static void WriteNoThrow()
    {
        try
        {
            if (_stateWriter is not null)
            {
                _stateWriter(CreateStateNoLock());
                return;
            }

            var directory = ResolveStateDirectory();
            if (string.IsNullOrWhiteSpace(directory))
            {
                // When no root path is known, nothing is written for this update.
                return;
            }

            Directory.CreateDirectory(directory);
            var statePath = Path.Combine(directory, StateFileName);
            var json = JsonSerializer.Serialize(
                CreateStateNoLock(),
                new JsonSerializerOptions
                {
                    WriteIndented = true,
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                });
            // The file is rewritten in full on each update, so it always holds only the latest
            // snapshot.
            File.WriteAllText(statePath, json);
        }
        catch
        {
            // Status reporting must never interfere with the IL2CPP startup path.
        }
    }

    /// <summary>
    /// The availability map is copied into a new dictionary, so the snapshot handed to a writer
    /// does not change when later probes update the live map.
    /// </summary>
    private static object CreateStateNoLock() => new
    {
        Version = 1,
        WrittenAtUtc = DateTimeOffset.UtcNow.ToString("O"),
        Status = _status,
        Detail = _detail,
        Failed = _failed,
        GameAssemblyLoaded = _gameAssemblyLoaded,
        RuntimeInvokeExportFound = _runtimeInvokeExportFound,
        RuntimeInvokePatched = _runtimeInvokePatched,
        RuntimeInvokePointer = _runtimeInvokePointer,
        ChainloaderExecutionStarted = _chainloaderExecutionStarted,
        ChainloaderExecuted = _chainloaderExecuted,
        HookDisposed = _hookDisposed,
        SelectedProvider = _selectedProvider,
        DetourProviderMode = _detourProviderMode,
        ProviderAvailability = new Dictionary<string, bool>(
            ProviderAvailability,
            StringComparer.OrdinalIgnoreCase),
        Il2CppInteropVersion = Environment.Version.ToString(),
        RuntimeFramework = RuntimeInformation.FrameworkDescription,
        GameRootPath = Paths.GameRootPath,
        ProcessName = Paths.ProcessName,
        LastError = _lastError
    };

    /// <summary>
    /// Takes the first non-blank root, in order: the plugin path, then plugins under the BepInEx
    /// root, then BepInEx/plugins under the game root. Returns null when all three are blank.
    /// </summary>
    private static string ResolveStateDirectory()
    {
        if (!string.IsNullOrWhiteSpace(Paths.PluginPath))
        {
            return Path.Combine(Paths.PluginPath, StateDirectoryName);
        }

        if (!string.IsNullOrWhiteSpace(Paths.BepInExRootPath))
        {
            return Path.Combine(Paths.BepInExRootPath, "plugins", StateDirectoryName);
        }

        if (!string.IsNullOrWhiteSpace(Paths.GameRootPath))
        {
            return Path.Combine(Paths.GameRootPath, "BepInEx", "plugins", StateDirectoryName);
        }

        return null;
    }

    private static string FormatPointer(IntPtr pointer)
    {
        // Zero prints as "0x0"; other values print as unpadded uppercase hex, so a pointer value
        // of 255 gives "0xFF".
        return pointer == IntPtr.Zero
            ? "0x0"
            : "0x" + pointer.ToInt64().ToString("X");
    }
}
