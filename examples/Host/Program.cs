// Plays the game process: starts the loader, then shows the library's branding, platform and log
// dispatch contract.
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using MonoMod.Utils;

// The first argument stands for the game executable. Without one, the host's own path is used, so
// the loader's folders sit beside the host.
Preloader.Run(args.Length > 0 ? args[0] : Environment.ProcessPath);

// Printed after Run, so the branding can see the paths that Run set.
Console.WriteLine(Branding.LoaderDisplayName);
Console.WriteLine(Branding.BepInExRuntimeVersion);
Console.WriteLine(PlatformHelper.Current);

ILogEventDispatcher dispatcher = new InOrderDispatcher();
dispatcher.Dispatch(null, new LogEventArgs("loader started"), new ILogListener[] { new ConsoleListener("first"), new ConsoleListener("second") });

class InOrderDispatcher : ILogEventDispatcher
{
    /// <summary>
    /// Hands the event to each listener in list order on the calling thread. A listener that throws
    /// stops the rest.
    /// </summary>
    public void Dispatch(object sender, LogEventArgs eventArgs, IReadOnlyList<ILogListener> listeners)
    {
        foreach (var listener in listeners)
            listener.LogEvent(sender, eventArgs);
    }
}

class ConsoleListener : ILogListener
{
    private readonly string _name;

    public ConsoleListener(string name) => _name = name;

    public void LogEvent(object sender, LogEventArgs eventArgs) => Console.WriteLine($"[{_name}] {eventArgs.Data}");
}
