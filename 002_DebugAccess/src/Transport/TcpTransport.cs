namespace Transport
{
    using System;
    using System.IO;
    using System.Net.Sockets;

    /// <summary>
    /// TCP connection to the PC. Sends from several threads are serialised; a send on a
    /// connection that has ended is dropped, since the reader sees the end.
    /// </summary>
    public class TcpTransport : ITransport
    {
        #region variables

        TcpClient client_;
        NetworkStream stream_;
        object sendLock_ = new object();
        #endregion

        #region initialisation functions

        public TcpTransport(string host, int port)
        {
            client_ = new TcpClient(host, port);
            stream_ = client_.GetStream();
        }

        #endregion

        public void SendData(byte[] data)
        {
            lock (sendLock_)
            {
                try
                {
                    stream_.Write(data, 0, data.Length);
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        public bool ReceiveData(byte[] buffer, int count)
        {
            try
            {
                for (int read = 0, last; read < count; read += last)
                {
                    last = stream_.Read(buffer, read, count - read);
                    if (last == 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            return false;
        }

        public void CloseConnection()
        {
            client_.Close();
        }
    }
}
