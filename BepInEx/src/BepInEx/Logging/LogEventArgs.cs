using System;

namespace BepInEx.Logging
{
    /// <summary>
    /// A log event, carrying the logged data.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data) {
            Data = data;
        }

        public object Data { get; }
    }
}
