namespace FileAccess
{
    /// <summary>
    /// Decodes the PC's file access requests.
    /// </summary>
    public interface IFADecoder
    {
        void DecodeDataPduPayload(byte[] data);
        void RegisterFileHandling(IFileHandling fileHandling);
    }
}
