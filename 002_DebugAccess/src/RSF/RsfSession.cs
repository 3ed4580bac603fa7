namespace RSF
{
    using System;
    using System.Collections;
    using Transport;

    /// <summary>
    /// RSF session with the PC: registers the services on channels 1, 2, ..., hands the
    /// contents of each DATA PDU from the PC to the decoder of its channel, and sends the
    /// services' messages. The session ends on OUT_ or when the connection ends.
    /// </summary>
    public class RsfSession : IRSF
    {
        #region variables

        const int HeaderSize = 16;
        const uint DataTag = 1145132097U; /*DATA*/
        const uint LogoutTag = 1330992160U; /*OUT_*/

        /// <summary>
        /// How long the session counts as in use after DATA from the PC.
        /// </summary>
        static readonly TimeSpan InUseTime = TimeSpan.FromSeconds(3);

        ITransport transport_;
        IPduEncoder pduEncoder_;
        ArrayList services_ = new ArrayList();
        DateTime lastData_ = DateTime.MinValue;
        #endregion

        #region initialisation functions

        public RsfSession(ITransport transport, IPduEncoder pduEncoder)
        {
            transport_ = transport;
            pduEncoder_ = pduEncoder;
        }

        /// <summary>
        /// Registers a service on the next channel and tells the PC (REG_).
        /// </summary>
        /// <param name="name">Service name.</param>
        /// <param name="decoder">Takes the contents of each DATA PDU on the channel.</param>
        public IService RegisterService(String name, Action<byte[]> decoder)
        {
            Service service = new Service(name, (uint)services_.Count + 1, decoder);
            services_.Add(service);
            pduEncoder_.SendRegisterPdu(name);
            return service;
        }

        #endregion

        public void SendMessage(byte[] data, IService service)
        {
            pduEncoder_.SendDataPdu(data, service.Channel);
        }

        /// <summary>
        /// True while DATA comes from the PC.
        /// </summary>
        public bool InUse
        {
            get { return DateTime.Now - lastData_ < InUseTime; }
        }

        /// <summary>
        /// Reads PDUs from the PC until OUT_ or the end of the connection.
        /// </summary>
        public void ReadPdus()
        {
            byte[] header = new byte[HeaderSize];
            while (transport_.ReceiveData(header, HeaderSize))
            {
                uint tag = Endian.SwapUint(BitConverter.ToUInt32(header, 0));
                ushort channel = Endian.SwapUshort(BitConverter.ToUInt16(header, 4));
                int length = Endian.SwapInt(BitConverter.ToInt32(header, 8));
                byte[] contents = new byte[(length + 3) & ~3];
                if (tag == LogoutTag || !transport_.ReceiveData(contents, contents.Length))
                {
                    return;
                }
                if (tag == DataTag && channel >= 1 && channel <= services_.Count)
                {
                    lastData_ = DateTime.Now;
                    Array.Resize(ref contents, length);
                    ((Service)services_[channel - 1]).Decoder(contents);
                }
            }
        }

        /// <summary>
        /// A registered service.
        /// </summary>
        private class Service : IService
        {
            public Service(String name, uint channel, Action<byte[]> decoder)
            {
                Name = name;
                Channel = channel;
                Decoder = decoder;
            }

            public String Name { get; private set; }
            public uint Channel { get; private set; }
            public Action<byte[]> Decoder { get; private set; }
        }
    }
}
