namespace DebugAccess
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Serves the PC's debug log requests: a followed log is sent whole, then what is appended
    /// to it, every second, until the PC stops following it.
    /// </summary>
    public class DebugHandling : IDebugHandling, IDisposable
    {
        #region variables

        /// <summary>
        /// Most log bytes one NEFD message carries; older bytes are left out.
        /// </summary>
        const int MaxLogBytes = 8192;
        const int PollMilliseconds = 1000;
        const uint ERROR_FILE_NOT_FOUND = 2;

        IDAEncoder debugEncoder_;

        /// <summary>
        /// Followed logs: name to the number of bytes already read.
        /// </summary>
        Hashtable followed_ = new Hashtable();
        Timer timer_;
        #endregion

        #region initialisation functions

        public DebugHandling(IDAEncoder debugEncoder)
        {
            debugEncoder_ = debugEncoder;
            timer_ = new Timer(SendAppendedLogs, null, PollMilliseconds, PollMilliseconds);
        }

        #endregion

        #region Local utility functions

        private void SendAppendedLogs(object state)
        {
            lock (followed_)
            {
                foreach (string logName in new ArrayList(followed_.Keys))
                {
                    SendAppended(logName);
                }
            }
        }

        /// <summary>
        /// Sends what the log has gathered since the last read.
        /// </summary>
        private void SendAppended(string logName)
        {
            try
            {
                using (FileStream log = new FileStream(logName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    long read = (long)followed_[logName];
                    if (log.Length < read)
                    {
                        read = 0;       // Emptied since the last read
                    }
                    long skipped = Math.Max(0, log.Length - read - MaxLogBytes);
                    byte[] logText = new byte[log.Length - read - skipped];
                    log.Position = read + skipped;
                    followed_[logName] = read + skipped + log.Read(logText, 0, logText.Length);
                    if (logText.Length > 0)
                    {
                        debugEncoder_.SendLogData(logName, logText, (int)skipped);
                    }
                }
            }
            catch (IOException)
            {
                // Removed for now; it is read again when it comes back.
            }
        }

        #endregion

        public void DebugStartRequestReceived(String logName)
        {
            lock (followed_)
            {
                if (!File.Exists(logName))
                {
                    debugEncoder_.SendNack(ERROR_FILE_NOT_FOUND);
                    return;
                }
                debugEncoder_.SendAck();
                followed_[logName] = 0L;
                SendAppended(logName);
            }
        }

        public void DebugStopRequestReceived(String logName)
        {
            lock (followed_)
            {
                followed_.Remove(logName);
            }
            debugEncoder_.SendAck();
        }

        public void DebugClearRequestReceived(String logName)
        {
            lock (followed_)
            {
                try
                {
                    new FileStream(logName, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite).Dispose();
                }
                catch (IOException)
                {
                    debugEncoder_.SendNack(ERROR_FILE_NOT_FOUND);
                    return;
                }
                if (followed_.Contains(logName))
                {
                    followed_[logName] = 0L;
                }
                debugEncoder_.SendAck();
            }
        }

        public void Dispose()
        {
            timer_.Dispose();
        }
    }
}
