namespace FileAccess
{
    /// <summary>
    /// Writes the file access replies to the PC.
    /// </summary>
    public interface IFAEncoder
    {
        void SendDriveList(byte[] driveLetters);
        void StartFolderListSend(string folderName);
        void SendFolderList();
        bool FolderSendActive();
        void SendDriveInfo(long freeSize, long sizeOfDrive);
        void SendFile(ushort pduIndex, ushort pduCount, byte[] data);
        void SendAck();
        void SendNack(uint errorCode);
    }
}
