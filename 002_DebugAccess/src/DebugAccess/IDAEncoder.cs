namespace DebugAccess
{
    using System;

    /// <summary>
    /// Writes the debug log replies to the PC.
    /// </summary>
    public interface IDAEncoder
    {
        void SendAck();
        void SendNack(uint errorCode);
        void SendLogData(String fileName, byte[] logText, int numberOfSkippedBytes);
    }
}
