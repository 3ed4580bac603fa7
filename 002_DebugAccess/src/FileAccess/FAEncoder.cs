namespace FileAccess
{
    using System;
    using System.IO;
    using System.Text;

    using RSF;
    /// <summary>
    /// FAEncoder implementation for protocol version 4.0.
    /// Drive information is provided by driveHook, and folder
    /// listings are sent in slices of at most sliceSize bytes.
    /// </summary>
    public class FAEncoder : IFAEncoder
    {
        #region variables

        //Folder listing related info.
        IRSF RPM_;
        IService FileAccessService_;
        IDriveInfoHook driveHook_;

        DirectoryInfo currentFolder_;
        FileSystemInfo[] currentFolderContents_;

        ushort slicesCount_ = 0;
        ushort sliceIndex_ = 0;
        int currentFolderContent_ = 0;
        string listingFolder_;
        bool folderSendActive_= false;
        int sliceSize_ = 15360;
        #endregion

        #region initialisation functions

        public FAEncoder(IRSF rsf)
        {
            RPM_ = rsf;
        }

        public FAEncoder(IRSF rsf, IDriveInfoHook driveHook, int sliceSize)
        {
            RPM_ = rsf;
            this.driveHook_ = driveHook;
            this.sliceSize_ = sliceSize;
        }

        public void RegisterFileAccessService(IService service)
        {
            FileAccessService_ = service;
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

        public void SendDriveList(byte[] driveLetters)
        {
            byte[] datahead = GetDataHeader(
                                1179208773U /*FILE*/,
                                1380929364U /*ROOT*/, 
                                (uint)driveLetters.Length
                                           );
            byte[] data = new byte[datahead.Length + driveLetters.Length];
            datahead.CopyTo(data, 0);
            driveLetters.CopyTo(data, datahead.Length);
            RPM_.SendMessage(data, FileAccessService_);
        }
        
        #region Folder list sending functions

        public void StartFolderListSend(string folderName)
        {
            listingFolder_ = folderName;
            
            string[] entries = Directory.GetFileSystemEntries(listingFolder_);
            
            // size of the payload until now.
            uint payloadLength = 4;
            sliceIndex_ = 0;
            slicesCount_ = 1;
            currentFolderContent_ = 0; 
            
            int namesCount = entries.Length;

            for (int i = 0; i < namesCount; i++)
            {
                // size of a single list item.
                uint listItemSize = (uint)(17 + (Path.GetFileName(entries[i]).Length << 1));

                if (payloadLength + listItemSize > sliceSize_)   // PDA file Rcv direct to disk size
                {
                    slicesCount_++;
                    payloadLength = 4;
                }
                payloadLength += listItemSize;
            }
            
            SendFolderList();     
        }

        public void SendFolderList()
        {
            ++sliceIndex_;
            ushort pduIndexInNetOrder = sliceIndex_;
            ushort pduCountInNetOrder = slicesCount_;
            
            folderSendActive_ = false;
            
            if (sliceIndex_ < slicesCount_)
            {
                folderSendActive_ = true;
            }
            
            if (BitConverter.IsLittleEndian)
            {
                pduIndexInNetOrder = Endian.SwapUshort(pduIndexInNetOrder);
                pduCountInNetOrder = Endian.SwapUshort(pduCountInNetOrder);
            }
            
            if (sliceIndex_ == 1)
            {
                currentFolder_ = new DirectoryInfo(listingFolder_);
                currentFolderContents_ = currentFolder_.GetFileSystemInfos();
            }
            
            int count = currentFolderContents_.Length;
            
            // serializing the file/folder names set 
            byte[] binaryStringList = null;
            using(MemoryStream stream = new MemoryStream())
            {
                stream.Write(System.BitConverter.GetBytes(pduIndexInNetOrder), 0, 2);
                stream.Write(System.BitConverter.GetBytes(pduCountInNetOrder), 0, 2);
                
                for (int i=currentFolderContent_; i < count; i++)
                {
                    FileSystemInfo currentEntry = currentFolderContents_[i];
                    uint listItemSize = (uint)(17 + (currentEntry.Name.Length << 1));
                    
                    if ((stream.Length + listItemSize) > sliceSize_)
                    {
                        currentFolderContent_ = i;
                        break;
                    }
                    uint fileSize = 0;
                    if ((currentEntry.Attributes & FileAttributes.Directory) != FileAttributes.Directory)
                    {
                        FileInfo entryInfo = new FileInfo(currentEntry.FullName);
                        fileSize = (uint)entryInfo.Length;
                    }
                    
                    long timeModified = GetTimeStampInUTCMilliseconds(currentEntry.LastWriteTime);
                    byte[] nameData = Encoding.Unicode.GetBytes(currentEntry.Name);
                    uint nameLength = (uint)nameData.Length;
                    if (BitConverter.IsLittleEndian)
                    {
                        fileSize = Endian.SwapUint(fileSize);
                        timeModified = Endian.SwapLong(timeModified);
                        nameLength = Endian.SwapUint(nameLength);
                    }
                    
                    byte pcLikeFileAttr = 0;
                    if ((currentEntry.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        pcLikeFileAttr |= 0x80;
                    }
                    if ((currentEntry.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        pcLikeFileAttr |= 0x40;
                    }
                    
                    stream.Write(System.BitConverter.GetBytes(fileSize), 0, 4);
                    stream.Write(System.BitConverter.GetBytes(timeModified), 0, 8);
                    stream.Write(System.BitConverter.GetBytes((short)pcLikeFileAttr), 0, 1);
                    stream.Write(System.BitConverter.GetBytes(nameLength), 0, 4);
                    stream.Write(nameData, 0, nameData.Length);
                }
                binaryStringList = stream.ToArray();
            }
            
            byte[] datahead = GetDataHeader(
                                1179208773U /*FILE*/,
                            1145655840U /*DIR_*/, 
                                (uint)binaryStringList.Length
                                           );
            byte[] data = new byte[datahead.Length + binaryStringList.Length];
            datahead.CopyTo(data, 0);
            binaryStringList.CopyTo(data, datahead.Length);
            RPM_.SendMessage(data, FileAccessService_);
            
        }

        public void SendDriveInfo(long freeSize, long sizeOfDrive)
        {
            if(this.driveHook_ != null)
            {
                this.driveHook_.GetDriveInfo(freeSize, sizeOfDrive);
            }
            byte[] space;
            using(MemoryStream stream = new MemoryStream())
            {
                if (BitConverter.IsLittleEndian)
                {
                    freeSize = Endian.SwapLong(freeSize);
                    sizeOfDrive = Endian.SwapLong(sizeOfDrive);
                }
                stream.Write(System.BitConverter.GetBytes(freeSize), 0, 8);
                stream.Write(System.BitConverter.GetBytes(sizeOfDrive), 0, 8);
            
                space = stream.ToArray();
            }
            
            byte[] datahead = GetDataHeader(
                                1179208773U /*FILE*/,
                            1179796805U /*FREE*/, 
                                (uint)space.Length
                                           );
            byte[] data = new byte[datahead.Length + space.Length];
            datahead.CopyTo(data, 0);
            space.CopyTo(data, datahead.Length);
            RPM_.SendMessage(data, FileAccessService_);
        }
        #endregion
        
        #region File Transfer (READ/WRITE) functions

        public void SendFile(ushort pduIndex, ushort pduCount, byte[] data)
        {
            byte[] payload;

            using(MemoryStream stream = new MemoryStream())
            {
                
                if (BitConverter.IsLittleEndian)
                {
                    pduIndex = Endian.SwapUshort(pduIndex);
                    pduCount = Endian.SwapUshort(pduCount);
                }
                stream.Write(System.BitConverter.GetBytes(pduIndex), 0, 2);
                stream.Write(System.BitConverter.GetBytes(pduCount), 0, 2);
                stream.Write(data, 0, data.Length);
                payload = stream.ToArray();
            }
            
            byte[] datahead = GetDataHeader(
                                1179208773U /*FILE*/,
                            1380270404U /*READ*/, 
                                (uint)payload.Length
                                           );
            byte[] rData = new byte[datahead.Length + payload.Length];
            datahead.CopyTo(rData, 0);
            payload.CopyTo(rData, datahead.Length);
            RPM_.SendMessage(rData, FileAccessService_);
        }
        
        public bool FolderSendActive()
        {
            return folderSendActive_;
        }

        #endregion

        #region Acknowledgement and error informing functions

        
        public void SendAck()
        {
            byte[] datahead = GetDataHeader(
                                1179208773U /*FILE*/,
                            1094929184U /*ACK_*/, 
                                0
                                           );
            RPM_.SendMessage(datahead, FileAccessService_);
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
                                1179208773U /*FILE*/,
                            1312899915U /*NACK*/, 
                                (uint)payload.Length
                                           );
            byte[] data = new byte[datahead.Length + payload.Length];
            datahead.CopyTo(data, 0);
            payload.CopyTo(data, datahead.Length);
            RPM_.SendMessage(data, FileAccessService_);
        }

        #endregion

        #region utility functions

        public static long GetTimeStampInUTCMilliseconds(DateTime time)
        {
            DateTime utc1970 = new DateTime(1970,1,1);
            return (time.ToFileTimeUtc() - utc1970.ToFileTimeUtc()) / (10*1000);
        }
        #endregion

    }
}
