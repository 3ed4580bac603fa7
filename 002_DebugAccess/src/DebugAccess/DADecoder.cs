namespace DebugAccess
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Text;
    using RSF;
    
    public class DADecoder : IDADecoder
    {
        #region variables

        private delegate void PayloadDecoder(byte[] data);

        private uint hashKey;

        private IDebugHandling debugHandling_;

        private Hashtable payloadHandlers_ = new Hashtable(7);
        #endregion

        #region initialisation functions

        public DADecoder()
        {
            PopulatePayloadDecoders();
        }

        #endregion

        #region Local utility functions

        private void PopulatePayloadDecoders()
        {
            BindingFlags access = BindingFlags.Instance|BindingFlags.NonPublic;

            //NOTE: PC tags ar in Little-Endian. 
            payloadHandlers_.Add( 1398030662U/*STAF*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(DADecoder).GetMethod("DecodeStartFileReading", access)
                                                  ));
            payloadHandlers_.Add( 1398034246U/*STOF*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(DADecoder).GetMethod("DecodeStopFileReading", access)
                                                  ));
            payloadHandlers_.Add(1129071954U/*CLER*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(DADecoder).GetMethod("DecodeClearFile", access)
                                                  ));
        }

        #endregion

        #region Public methods

        public void RegisterDebugHandling(IDebugHandling debugHandling)
        {
            debugHandling_ = debugHandling; 
        }


        
        public void DecodeDataPduPayload(byte[] data)
        {
            hashKey = RSF.Endian.SwapUint(BitConverter.ToUInt32(data,4));
            PayloadDecoder decoder = (PayloadDecoder)payloadHandlers_[hashKey];
            if (decoder != null)
            {
                decoder(data);
            }
        }
        
        #endregion
        #region decoder methods

        private void DecodeStartFileReading(byte[] data)
        {
            uint logNameLength = Endian.SwapUint(BitConverter.ToUInt32(data,8));
            String logName = System.Text.Encoding.ASCII.GetString(data, 12, (int)logNameLength);
            debugHandling_.DebugStartRequestReceived(logName);
        }
        
        private void DecodeStopFileReading(byte[] data)
        {
            uint logNameLength = Endian.SwapUint(BitConverter.ToUInt32(data,8));
            String logName = System.Text.Encoding.ASCII.GetString(data, 12, (int)logNameLength);
            debugHandling_.DebugStopRequestReceived(logName);
        }

        private void DecodeClearFile(byte[] data)
        {
            uint logNameLength = Endian.SwapUint(BitConverter.ToUInt32(data,8));
            String logName = System.Text.Encoding.ASCII.GetString(data, 12, (int)logNameLength);
            debugHandling_.DebugClearRequestReceived(logName);
        }

        #endregion
    }
}
