namespace FileAccess
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Serves the PC's file access requests on the device's file system and answers
    /// through FAEncoder: the reply, ACK_, or NACK with a Win32 error code.
    /// </summary>
    public class FileHandling : IFileHandling
    {
        #region variables

        /// <summary>
        /// File bytes in one READ reply, so that a reply fits one DATA PDU.
        /// </summary>
        const int ReadSliceSize = 8160;
        const string StorageCardFolder = "\\Storage Card";
        const uint ERROR_FILE_NOT_FOUND = 2;
        const uint ERROR_PATH_NOT_FOUND = 3;
        const uint ERROR_ACCESS_DENIED = 5;
        const uint ERROR_GEN_FAILURE = 31;
        const uint ERROR_DIR_NOT_EMPTY = 145;
        const uint ERROR_ALREADY_EXISTS = 183;

        IFAEncoder fileEncoder_;

        FileStream readFile_;
        ushort readIndex_;
        ushort readCount_;

        FileStream writeFile_;
        string writeName_;
        uint writeSize_;
        uint writeDate_;
        #endregion

        #region initialisation functions

        public FileHandling(IFAEncoder fileEncoder)
        {
            fileEncoder_ = fileEncoder;
        }

        #endregion

        #region Local utility functions

        /// <summary>
        /// Runs a request; a failure is answered with NACK.
        /// </summary>
        private void Serve(Action request)
        {
            try
            {
                request();
            }
            catch (FileNotFoundException)
            {
                fileEncoder_.SendNack(ERROR_FILE_NOT_FOUND);
            }
            catch (DirectoryNotFoundException)
            {
                fileEncoder_.SendNack(ERROR_PATH_NOT_FOUND);
            }
            catch (UnauthorizedAccessException)
            {
                fileEncoder_.SendNack(ERROR_ACCESS_DENIED);
            }
            catch (Exception)
            {
                fileEncoder_.SendNack(ERROR_GEN_FAILURE);
            }
        }

        private static bool Exists(string name)
        {
            return File.Exists(name) || Directory.Exists(name);
        }

        /// <summary>
        /// Sends the next slice of the file being read; the last one ends the read.
        /// </summary>
        private void SendReadSlice()
        {
            byte[] slice = new byte[Math.Min(ReadSliceSize, readFile_.Length - readFile_.Position)];
            readFile_.Read(slice, 0, slice.Length);
            fileEncoder_.SendFile(++readIndex_, readCount_, slice);
            if (readIndex_ == readCount_)
            {
                readFile_.Dispose();
                readFile_ = null;
            }
        }

        /// <summary>
        /// Closes the file being written and gives it its date (seconds since 1970 UTC).
        /// </summary>
        private void CloseWrittenFile()
        {
            writeFile_.Dispose();
            writeFile_ = null;
            File.SetLastWriteTimeUtc(writeName_, new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(writeDate_));
        }

        #endregion

        public void RootInfoRequestReceived()
        {
            string drives = Directory.Exists(StorageCardFolder) ? "CD" : "C";
            fileEncoder_.SendDriveList(Encoding.ASCII.GetBytes(drives));
        }

        public void FolderListRequestReceived(String folderName)
        {
            Serve(delegate { fileEncoder_.StartFolderListSend(folderName); });
        }

        public bool IsSlicedSendActive()
        {
            return fileEncoder_.FolderSendActive();
        }

        public void SendNextDataSlice()
        {
            fileEncoder_.SendFolderList();
        }

        public void DriveInfoRequestReceived(String driveFolder)
        {
            Serve(delegate
            {
                string folder = Path.GetFullPath(driveFolder);
                DriveInfo volume = null;
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    string root = drive.RootDirectory.FullName;
                    if (folder.StartsWith(root) && (volume == null || root.Length > volume.RootDirectory.FullName.Length))
                    {
                        volume = drive;
                    }
                }
                fileEncoder_.SendDriveInfo(volume.AvailableFreeSpace, volume.TotalSize);
            });
        }

        public void SendFileRequestReceived(String fileName)
        {
            Serve(delegate
            {
                readFile_ = new FileStream(fileName, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
                readIndex_ = 0;
                readCount_ = (ushort)Math.Max(1, (readFile_.Length + ReadSliceSize - 1) / ReadSliceSize);
                SendReadSlice();
            });
        }

        public void AckReceived()
        {
            if (readFile_ != null)
            {
                Serve(SendReadSlice);
            }
        }

        public void CreateFileRequestReceived(uint fileSize, uint fileDate, String fileName)
        {
            Serve(delegate
            {
                writeFile_ = new FileStream(fileName, FileMode.Create, System.IO.FileAccess.Write);
                writeName_ = fileName;
                writeSize_ = fileSize;
                writeDate_ = fileDate;
                if (fileSize == 0)
                {
                    CloseWrittenFile();
                }
                fileEncoder_.SendAck();
            });
        }

        public void TransferRequestReceived(byte[] content)
        {
            Serve(delegate
            {
                writeFile_.Write(content, 0, content.Length);
                if (writeFile_.Length >= writeSize_)
                {
                    CloseWrittenFile();
                }
                fileEncoder_.SendAck();
            });
        }

        public void CreateFolderRequestReceived(String folderName)
        {
            Serve(delegate
            {
                if (Exists(folderName))
                {
                    fileEncoder_.SendNack(ERROR_ALREADY_EXISTS);
                    return;
                }
                Directory.CreateDirectory(folderName);
                fileEncoder_.SendAck();
            });
        }

        public void DeleteFileRequestReceived(String fileName)
        {
            Serve(delegate
            {
                if (!File.Exists(fileName))
                {
                    fileEncoder_.SendNack(ERROR_FILE_NOT_FOUND);
                    return;
                }
                File.Delete(fileName);
                fileEncoder_.SendAck();
            });
        }

        public void DeleteFolderRequestReceived(String folderName, bool recursive)
        {
            Serve(delegate
            {
                if (!recursive && Directory.GetFileSystemEntries(folderName).Length > 0)
                {
                    fileEncoder_.SendNack(ERROR_DIR_NOT_EMPTY);
                    return;
                }
                Directory.Delete(folderName, recursive);
                fileEncoder_.SendAck();
            });
        }

        public void RenameRequestReceived(String currentName, String proposedName)
        {
            Serve(delegate
            {
                if (Exists(proposedName))
                {
                    fileEncoder_.SendNack(ERROR_ALREADY_EXISTS);
                    return;
                }
                if (Directory.Exists(currentName))
                {
                    Directory.Move(currentName, proposedName);
                }
                else
                {
                    File.Move(currentName, proposedName);
                }
                fileEncoder_.SendAck();
            });
        }

        public void CancelRequestReceived()
        {
            if (readFile_ != null)
            {
                readFile_.Dispose();
                readFile_ = null;
            }
            if (writeFile_ != null)
            {
                writeFile_.Dispose();
                writeFile_ = null;
                File.Delete(writeName_);
            }
            fileEncoder_.SendAck();
        }
    }
}
