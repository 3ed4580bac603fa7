namespace Transport
{
    /// <summary>
    /// Connection to the PC.
    /// </summary>
    public interface ITransport
    {
        /// <summary>
        /// Sends the bytes as they are.
        /// </summary>
        void SendData(byte[] data);

        /// <summary>
        /// Reads exactly count bytes into buffer.
        /// </summary>
        /// <returns>False when the connection has ended.</returns>
        bool ReceiveData(byte[] buffer, int count);

        /// <summary>
        /// Closes the connection.
        /// </summary>
        void CloseConnection();
    }
}
