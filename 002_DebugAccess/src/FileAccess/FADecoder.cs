namespace FileAccess
{
    using System;
    using System.IO;
    using System.Collections;
    using System.Reflection;
    using System.Text;
    using RSF;
    
    /// <summary>
    /// FADecoder implementation for protocol version 4.0.
    /// Paths on drive C are mapped to the root folder, paths on
    /// all other drives are mapped under the folder "Storage Card".
    /// </summary>
    public class FADecoder : IFADecoder, IDisposable
    {
        #region variables

        private delegate void PayloadDecoder(byte[] data);

        private bool constructPayload = false;
        private uint hashKey;
        private uint payloadLength;
        private MemoryStream payloadConstructor;

        private IFileHandling fileHandling_;

        private Hashtable payloadHandlers_ = new Hashtable(12);
        #endregion

        #region initialisation functions

        public FADecoder()
        {
            PopulatePayloadDecoders();
        }

        #endregion

        #region Local utility functions

        private void PopulatePayloadDecoders()
        {
            BindingFlags access = BindingFlags.Instance|BindingFlags.NonPublic;

            //NOTE: PC tags ar in Little-Endian. 
            payloadHandlers_.Add(1380929364U/*ROOT*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(FADecoder).GetMethod("DecodeRootInfo", access)
                                                  ));
            payloadHandlers_.Add(1145655840U/*DIR_*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(FADecoder).GetMethod("DecodeFolderList", access)
                                                  ));
            payloadHandlers_.Add(1179796805U/*FREE*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(FADecoder).GetMethod("DecodeFreeSpace", access)
                                                  ));
            payloadHandlers_.Add(1094929184U/*ACK_*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(FADecoder).GetMethod("DecodeAck", access)
                                                  ));
            payloadHandlers_.Add(1129465153U/*CREA*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(FADecoder).GetMethod("DecodeCreateFile", access)
                                                  ));
            payloadHandlers_.Add(1414676814U/*TRAN*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(FADecoder).GetMethod("DecodeTransfer", access)
                                                  ));
            payloadHandlers_.Add(1380270404U/*READ*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(FADecoder).GetMethod("DecodeSendFile", access)
                                                  ));
            payloadHandlers_.Add(1296320850U/*MDIR*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(FADecoder).GetMethod("DecodeCreateFolder", access)
                                                  ));
            payloadHandlers_.Add(1145390665U/*DEFI*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(FADecoder).GetMethod("DecodeDeleteFile", access)
                                                  ));
            payloadHandlers_.Add(1145390671U/*DEFO*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(FADecoder).GetMethod("DecodeDeleteFolder", access)
                                                  ));
            payloadHandlers_.Add(1380273729U/*RENA*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(FADecoder).GetMethod("DecodeRename", access)
                                                  ));
            payloadHandlers_.Add(1128353347U/*CANC*/, 
                       Delegate.CreateDelegate(typeof(PayloadDecoder),
                                                  this,
                                                  typeof(FADecoder).GetMethod("DecodeCancel", access)
                                                  ));
        }

        #endregion

        public void DecodeDataPduPayload(byte[] data)
        {
            int length;

            if (constructPayload)
            {
                payloadConstructor.Write(data, 0, data.Length);
                length = (int)payloadConstructor.Length;
            }
            else
            {
                hashKey = Endian.SwapUint(BitConverter.ToUInt32(data,4));
                payloadLength = Endian.SwapUint(BitConverter.ToUInt32(data,8));
                length = data.Length;
            }

            if (length < (12 + payloadLength))
            {
                if (!constructPayload)
                {
                    payloadConstructor = new MemoryStream();
                    payloadConstructor.Write(data, 0, data.Length);
                }
                constructPayload = true;
                return;
            }
            if (constructPayload)
            {
                data = payloadConstructor.ToArray();
                constructPayload = false;
                payloadConstructor.Dispose();
            }
            PayloadDecoder decoder = (PayloadDecoder)payloadHandlers_[hashKey];
            if (decoder != null)
            {
                decoder(data);
            }
        }

        public void RegisterFileHandling(IFileHandling fileHandling)
        {
            fileHandling_ = fileHandling; 
        }

        private void DecodeCancel(byte[] data)
        {
            fileHandling_.CancelRequestReceived();
        }

        private void DecodeRootInfo(byte[] data)
        {
            fileHandling_.RootInfoRequestReceived();
        }

        private void DecodeFolderList(byte[] data)
        {
            fileHandling_.FolderListRequestReceived(DecodeFolder(data));
        }

        private void DecodeFreeSpace(byte[] data)
        {
            fileHandling_.DriveInfoRequestReceived(DecodeDrive(data));
        }

        private void DecodeAck(byte[] data)
        {
            /* Changes made for FOLDER LIST Acknowledge handling */
            if (fileHandling_.IsSlicedSendActive())
            {
                fileHandling_.SendNextDataSlice();
            }
            fileHandling_.AckReceived();
        }

        private void DecodeSendFile(byte[] data)
        {
            fileHandling_.SendFileRequestReceived(DecodeFolder(data));
        }
                
        private void DecodeCreateFolder(byte[] data)
        {
            fileHandling_.CreateFolderRequestReceived(DecodeFolder(data));
        }

        private void DecodeDeleteFile(byte[] data)
        {
            fileHandling_.DeleteFileRequestReceived(DecodeFolder(data));     
        }

        private void DecodeTransfer(byte[] data)
        {
            int offset = 12;
            byte[] content;
            using(MemoryStream mstream = new MemoryStream())
            {
                mstream.Write(data, offset, data.Length - offset);
                content = mstream.ToArray();
            }
            fileHandling_.TransferRequestReceived(content);     
        }

        private static String DecodeFolder(byte[] data)
        {
            uint fileNameLength = Endian.SwapUint(BitConverter.ToUInt32(data,12));
            String folderName = System.Text.Encoding.Unicode.GetString(data, 16, (int)fileNameLength*2);
            String fullFolderName = DriveName(folderName);
            return fullFolderName;
        }
        
        private void DecodeDeleteFolder(byte[] data)
        {
            bool flag = (Endian.SwapUint(BitConverter.ToUInt32(data,12))==0)?false:true;
            uint folderNameLength = Endian.SwapUint(BitConverter.ToUInt32(data,16));
            String folderName = System.Text.Encoding.Unicode.GetString(data, 20, (int)folderNameLength*2);
            String fullFolderName = DriveName(folderName);
            fileHandling_.DeleteFolderRequestReceived(fullFolderName, flag);
        }

        private void DecodeRename(byte[] data)
        {
            uint currentFolderNameLength = (Endian.SwapUint(BitConverter.ToUInt32(data,12))*2);
            uint proposedFolderNameLength = (Endian.SwapUint(BitConverter.ToUInt32(data,16))*2);
            String currentFolderName = System.Text.Encoding.Unicode.GetString(data, 20, (int)currentFolderNameLength);
            String proposedFolderName = System.Text.Encoding.Unicode.GetString(data, (20+((int)currentFolderNameLength)), (int)proposedFolderNameLength);
            String fullCurrentFolderName = DriveName(currentFolderName);
            String fullProposedFolderName = DriveName(proposedFolderName);
            fileHandling_.RenameRequestReceived(fullCurrentFolderName, fullProposedFolderName);
        }
        
        private void DecodeCreateFile(byte[] data)
        {
            uint fileSize = Endian.SwapUint(BitConverter.ToUInt32(data,12));
            uint fileDate = Endian.SwapUint(BitConverter.ToUInt32(data,16));
            uint fileNameLength = Endian.SwapUint(BitConverter.ToUInt32(data,20));
            String fileName = System.Text.Encoding.Unicode.GetString(data, 24, (int)fileNameLength*2);
            String fullFileName = DriveName(fileName);
            fileHandling_.CreateFileRequestReceived(fileSize, fileDate, fullFileName);     
        }

        private static String DecodeDrive(byte[] data)
        {
            String Drive;
            Drive = System.Text.Encoding.ASCII.GetString(data, 12, 1);
            if(Drive.CompareTo("C")==0)
            {
                Drive = "\\";
            }
            else
            {
                Drive = "\\Storage Card\\";
            }
            return Drive;
        }
        
        private static string DriveName(string folderName)
        {
            bool driveNameChanged = false;
            if(folderName[0].CompareTo('C')!=0 && folderName[0].CompareTo('c')!=0)
            {
                driveNameChanged = true;
            }
            folderName = folderName.Remove(0,2);               
            if (driveNameChanged)
            {
                folderName = folderName.Insert(0,"\\Storage Card");               
            }
            return folderName;
        }


        #region Dispose Methods

/// <summary>
/// This code added to correctly implement the disposable pattern.
/// </summary>
public void Dispose()
{
    Dispose(true);
    GC.SuppressFinalize(this);
}

protected virtual void Dispose(bool disposing)
{
    if (disposing)
    {
        if (payloadConstructor != null)
        {
            payloadConstructor.Close();
        }
    }

}

        #endregion
    }
}
