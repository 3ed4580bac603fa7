namespace DebugAccess
{
    /// <summary>
    /// Decodes the PC's debug log requests.
    /// </summary>
    public interface IDADecoder
    {
        void RegisterDebugHandling(IDebugHandling debugHandling);
        void DecodeDataPduPayload(byte[] data);
    }
}
