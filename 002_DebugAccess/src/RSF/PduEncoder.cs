namespace RSF
{
    using System;
    using System.IO;

    public class PduEncoder : IPduEncoder
    {
        #region variables

        const int MaxDataSize = 8176;
        Transport.ITransport transport_;
        #endregion

        #region initialisation functions

        public PduEncoder(Transport.ITransport transport)
        {
            transport_ = transport;
        }

        #endregion

        public void SendHelloPdu()
        {
            transport_.SendData(
                PduHeader.GetPduHeader(
                    1212501071U /*HELO*/, 
                    0, 
                    new byte[0]
                    )
                );
        }
        public void SendLogoutPdu()
        {
            transport_.SendData(
                PduHeader.GetPduHeader(
                    1330992160U /*OUT_*/, 
                    0, 
                    new byte[0]
                    )
                );    
        }

        public void SendRegisterPdu(String serviceName)
        {
            
            byte[] contents;
            using(MemoryStream mem = new MemoryStream())
            {
                contents = new byte[]{/*subline*/0x04,0x00,0x00,0x01};
                mem.Write(contents, 0, 4);
                PduFields.AddString(serviceName, mem);
                PduFields.AddString(String.Empty, mem);
                contents = mem.ToArray();
            }
            byte[] datahead = PduHeader.GetPduHeader(1380271904U /*REG_*/, 0, contents);
            byte[] data;
            
            data = new byte[datahead.Length+contents.Length];
            datahead.CopyTo(data, 0);
            contents.CopyTo(data, datahead.Length);
            
            transport_.SendData(
                data
                );    
            
        }

        public void SendAlivePdu()
        {
            transport_.SendData(
                PduHeader.GetPduHeader(
                    1095518550U /*ALIV*/, 
                    0, 
                    new byte[0]
                    )
                );
        }

        public void SendDataPdu(byte[] data, uint channel)
        {
            int dataLength = data.Length;

            int index = 0;
            
            do
            {
                using(MemoryStream stream = new MemoryStream())
                {
                    int padBytes = 0;

                    if (dataLength >= MaxDataSize)
                    {
                        stream.Write(data, index, MaxDataSize);
                        index += MaxDataSize;
                        dataLength -= MaxDataSize;
                    }
                    else
                    {
                        stream.Write(data, index, dataLength);
                        index += dataLength;
                        padBytes = dataLength%4;
                        dataLength -= dataLength;
                    }
                
                    byte[] datahead = PduHeader.GetPduHeader(
                        1145132097U /*DATA*/,
                        (ushort)channel, 
                        stream.ToArray()
                        );
                    // Pad bytes added in the last pdu.
                    byte[] padData;
                    if (padBytes != 0)
                    {
                        padData = new byte[4 - padBytes];
                        stream.Write(padData, 0, padData.Length);
                    }

                    byte[] pdu = new byte[datahead.Length+stream.ToArray().Length];
                    datahead.CopyTo(pdu, 0);
                    stream.ToArray().CopyTo(pdu, datahead.Length);
                
                    transport_.SendData(
                        pdu
                        );
                }
            }while(dataLength > 0);
        }




        public void CloseTransport()
        {
            transport_.CloseConnection();
        }
        
    }
}
