namespace BepInEx.Logging
{
    /// <summary>
    /// Receives the log events a dispatcher hands on.
    /// </summary>
    public interface ILogListener
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }
}
