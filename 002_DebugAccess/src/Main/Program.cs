namespace Main
{
    using System;
    using System.Threading;
    using DebugAccess;
    using FileAccess;
    using RSF;
    using Transport;

    /// <summary>
    /// RPMServices: connects to the PC and serves it file access and debug log access,
    /// and tells the UI its state.
    /// </summary>
    public static class Program
    {
        #region variables

        /// <summary>
        /// The PC's RSF port.
        /// </summary>
        internal const int Port = 5679;
        const int TickMilliseconds = 200;
        const int AliveTicks = 25;      // ALIV every 5 seconds
        const int RetryTicks = 15;      // AutoConnect tries again after 3 seconds

        /// <summary>
        /// Held while the process runs, so that no second copy starts.
        /// </summary>
        static IntPtr instance_;
        #endregion

        public static void Main()
        {
            instance_ = MainHelper.IsInstanceRunning();
            if (instance_ == IntPtr.Zero)
            {
                return;
            }
            MainHelper.SaveProcessId();
            MainHelper.EnableWiFi();

            StateMessenger messenger = new StateMessenger();
            messenger.SetStateTo("");
            while (Connect(messenger))
            {
            }
            messenger.SendStateToUI("4");
        }

        /// <summary>
        /// Connects to the PC and serves it.
        /// </summary>
        /// <returns>True to connect again (AutoConnect after a failure, AutoReboot after a session).</returns>
        internal static bool Connect(IStateMessenger messenger)
        {
            messenger.SendStateToUI("1");
            TcpTransport transport;
            try
            {
                transport = new TcpTransport(MainHelper.GetIPAddress(), Port);
            }
            catch (Exception)
            {
                return MainHelper.GetAutoConnect() && !WaitForKill(messenger, RetryTicks);
            }
            return RunSession(transport, messenger) && MainHelper.GetAutoReboot();
        }

        /// <summary>
        /// Registers the services and serves the PC until the UI's "Kill" or the session's end.
        /// </summary>
        /// <returns>False on "Kill", true when the session ended by itself.</returns>
        internal static bool RunSession(ITransport transport, IStateMessenger messenger)
        {
            PduEncoder pduEncoder = new PduEncoder(transport);
            pduEncoder.SendHelloPdu();
            RsfSession session = new RsfSession(transport, pduEncoder);

            FADecoder fileDecoder = new FADecoder();
            FAEncoder fileEncoder = new FAEncoder(session);
            fileEncoder.RegisterFileAccessService(session.RegisterService("FileAccess", fileDecoder.DecodeDataPduPayload));
            fileDecoder.RegisterFileHandling(new FileHandling(fileEncoder));

            DADecoder debugDecoder = new DADecoder();
            DAEncoder debugEncoder = new DAEncoder(session);
            debugEncoder.RegisterDebugAccessService(session.RegisterService("DebugAccess", debugDecoder.DecodeDataPduPayload));
            using (DebugHandling debugHandling = new DebugHandling(debugEncoder))
            {
                debugDecoder.RegisterDebugHandling(debugHandling);

                Thread reader = new Thread(session.ReadPdus);
                reader.IsBackground = true;
                reader.Start();
                for (int tick = 1; reader.IsAlive; tick++)
                {
                    if (WaitForKill(messenger, 0))
                    {
                        pduEncoder.SendLogoutPdu();
                        pduEncoder.CloseTransport();
                        return false;
                    }
                    messenger.SendStateToUI(session.InUse ? "3" : "2");
                    if (tick % AliveTicks == 0)
                    {
                        pduEncoder.SendAlivePdu();
                    }
                    Thread.Sleep(TickMilliseconds);
                }
            }
            pduEncoder.CloseTransport();
            return true;
        }

        /// <summary>
        /// Watches for the UI's "Kill" for the given number of ticks.
        /// </summary>
        /// <returns>True on "Kill".</returns>
        private static bool WaitForKill(IStateMessenger messenger, int ticks)
        {
            for (int tick = 0; messenger.GetStateFromUI() != "Kill"; tick++)
            {
                if (tick >= ticks)
                {
                    return false;
                }
                Thread.Sleep(TickMilliseconds);
            }
            return true;
        }
    }
}
