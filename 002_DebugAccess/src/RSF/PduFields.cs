namespace RSF
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Fields inside RSF PDU contents.
    /// </summary>
    public static class PduFields
    {
        /// <summary>
        /// Length (4, big-endian), the ASCII characters, zeros up to a multiple of 4.
        /// </summary>
        public static void AddString(String text, Stream stream)
        {
            byte[] characters = Encoding.ASCII.GetBytes(text);
            stream.Write(BitConverter.GetBytes(Endian.SwapInt(characters.Length)), 0, 4);
            stream.Write(characters, 0, characters.Length);
            stream.Write(new byte[4], 0, (4 - characters.Length % 4) % 4);
        }
    }
}
