namespace DebugAccess
{
    using System;

    /// <summary>
    /// Serves the debug log requests that DADecoder decodes.
    /// </summary>
    public interface IDebugHandling
    {
        void DebugStartRequestReceived(String logName);
        void DebugStopRequestReceived(String logName);
        void DebugClearRequestReceived(String logName);
    }
}
