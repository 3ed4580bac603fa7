namespace RSF
{
    using System;

    /// <summary>
    /// Writes RSF PDUs to the PC.
    /// </summary>
    public interface IPduEncoder
    {
        void SendHelloPdu();
        void SendLogoutPdu();
        void SendRegisterPdu(String serviceName);
        void SendAlivePdu();
        void SendDataPdu(byte[] data, uint channel);
        void CloseTransport();
    }
}
