namespace RSF
{
    using System;

    /// <summary>
    /// The 16-byte RSF PDU header.
    /// </summary>
    public static class PduHeader
    {
        /// <summary>
        /// Tag (4), channel (2), zero (2), contents length (4), zero (4); big-endian.
        /// </summary>
        public static byte[] GetPduHeader(uint tag, ushort channel, byte[] contents)
        {
            byte[] header = new byte[16];
            BitConverter.GetBytes(Endian.SwapUint(tag)).CopyTo(header, 0);
            BitConverter.GetBytes(Endian.SwapUshort(channel)).CopyTo(header, 4);
            BitConverter.GetBytes(Endian.SwapInt(contents.Length)).CopyTo(header, 8);
            return header;
        }
    }
}
