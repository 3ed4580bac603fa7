namespace FileAccess
{
    /// <summary>
    /// Sees the drive sizes that FAEncoder sends.
    /// </summary>
    public interface IDriveInfoHook
    {
        void GetDriveInfo(long freeSize, long sizeOfDrive);
    }
}
