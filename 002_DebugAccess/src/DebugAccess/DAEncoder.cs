namespace DebugAccess
{
    using System;
    using System.IO;
    using System.Text;

    using RSF;

    public class DAEncoder : IDAEncoder
    {
        #region variables

        IRSF RPM_;
        IService DebugAccessService_;

        String skippedBytesIndicator = "\n####### RPM DebugLog skipped {0} bytes of log #######\n\n";

        #endregion

        #region initialisation functions

        public DAEncoder(IRSF rsf)
        {
            RPM_ = rsf;
        }
 
        #endregion

        #region Common functions

        public static byte[] GetDataHeader(uint protocolTag, uint pduTag, uint payloadLength)
        {
            using(MemoryStream stream = new MemoryStream())
            {
                if (System.BitConverter.IsLittleEndian)
                {
                    protocolTag = Endian.SwapUint(protocolTag);
                    pduTag = Endian.SwapUint(pduTag);
                    payloadLength = Endian.SwapUint(payloadLength);
                }
                stream.Write(System.BitConverter.GetBytes(protocolTag), 0, 4);
                stream.Write(System.BitConverter.GetBytes(pduTag), 0, 4);
                stream.Write(System.BitConverter.GetBytes(payloadLength), 0, 4);
                return stream.ToArray();
            }
        }

        #endregion

        public void RegisterDebugAccessService(IService service)
        {
            DebugAccessService_ = service;
        }
        
        #region Acknowledgement and error informing functions

        
        public void SendAck()
        {
            byte[] datahead = GetDataHeader(
                                1179208784U /*FILP*/,
                            1094929184U /*ACK_*/, 
                                0
                                           );
            RPM_.SendMessage(datahead, DebugAccessService_);
        }
        
        
        public void SendNack(uint errorCode)
        {
            byte[] payload;
            
            using(MemoryStream stream = new MemoryStream())
            {
                if (BitConverter.IsLittleEndian)
                {
                    errorCode = Endian.SwapUint(errorCode);
                }
                stream.Write(System.BitConverter.GetBytes(errorCode), 0, 4);
                payload = stream.ToArray();
            }
            byte[] datahead = GetDataHeader(
                            1179208784U /*FILP*/,
                            1312899915U /*NACK*/, 
                                (uint)payload.Length
                                           );
            byte[] data = new byte[datahead.Length + payload.Length];
            datahead.CopyTo(data, 0);
            payload.CopyTo(data, datahead.Length);
            RPM_.SendMessage(data, DebugAccessService_);
        }

        #endregion

        public void SendLogData(String fileName, byte[] logText, int numberOfSkippedBytes)
        {

            int fileNameLength = fileName.Length;
            
            int logContentSize = logText.Length;
            String skippedLog = String.Empty;

            if(numberOfSkippedBytes > 0)
            {
                skippedLog = String.Format(skippedBytesIndicator, numberOfSkippedBytes);
                logContentSize += skippedLog.Length;
            }

            

            byte[] logMessage;
            
            using(MemoryStream stream = new MemoryStream())
            {
                if (BitConverter.IsLittleEndian)
                {
                    fileNameLength = Endian.SwapInt(fileNameLength);
                    logContentSize = Endian.SwapInt(logContentSize);
                }
                stream.Write(System.BitConverter.GetBytes(fileNameLength), 0, 4);
                stream.Write(Encoding.ASCII.GetBytes(fileName), 0, fileName.Length);
                stream.Write(System.BitConverter.GetBytes(logContentSize), 0, 4);
                stream.Write(Encoding.ASCII.GetBytes(skippedLog), 0, skippedLog.Length);
                stream.Write(logText, 0, logText.Length);
                logMessage = stream.ToArray();
            }
            byte[] datahead = GetDataHeader(
                                1179208784U /*FILP*/,
                            1313162820U /*NEFD*/, 
                                (uint)logMessage.Length
                                           );
            byte[] data = new byte[datahead.Length + logMessage.Length];
            datahead.CopyTo(data, 0);
            logMessage.CopyTo(data, datahead.Length);
            RPM_.SendMessage(data, DebugAccessService_);
        }
    }
}
