namespace FileAccess
{
    using System;

    /// <summary>
    /// Serves the file access requests that FADecoder decodes.
    /// </summary>
    public interface IFileHandling
    {
        void RootInfoRequestReceived();
        void FolderListRequestReceived(String folderName);
        void DriveInfoRequestReceived(String driveFolder);
        bool IsSlicedSendActive();
        void SendNextDataSlice();
        void AckReceived();
        void SendFileRequestReceived(String fileName);
        void CreateFileRequestReceived(uint fileSize, uint fileDate, String fileName);
        void TransferRequestReceived(byte[] content);
        void CreateFolderRequestReceived(String folderName);
        void DeleteFileRequestReceived(String fileName);
        void DeleteFolderRequestReceived(String folderName, bool recursive);
        void RenameRequestReceived(String currentName, String proposedName);
        void CancelRequestReceived();
    }
}
