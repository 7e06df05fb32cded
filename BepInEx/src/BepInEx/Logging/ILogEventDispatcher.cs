using System.Collections.Generic;

namespace BepInEx.Logging
{
    /// <summary>
    /// Passes log events to listeners.
    /// </summary>
    public interface ILogEventDispatcher
    {
        /// <summary>
        /// Gets every listener for each event; order and invocation are left to the implementer.
        /// </summary>
        void Dispatch(object sender, LogEventArgs eventArgs, IReadOnlyList<ILogListener> listeners);
    }
}
