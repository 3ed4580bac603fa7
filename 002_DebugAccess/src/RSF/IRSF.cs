namespace RSF
{
    /// <summary>
    /// RSF session: carries the services' messages to the PC.
    /// </summary>
    public interface IRSF
    {
        /// <summary>
        /// Sends one service message in DATA PDUs on the service's channel.
        /// </summary>
        void SendMessage(byte[] data, IService service);
    }
}
