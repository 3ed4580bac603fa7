namespace RSF
{
    using System;

    /// <summary>
    /// Byte order swaps between this machine and the network (big-endian).
    /// </summary>
    public static class Endian
    {
        public static uint SwapUint(uint value)
        {
            return (value >> 24) | ((value >> 8) & 0xFF00U) | ((value << 8) & 0xFF0000U) | (value << 24);
        }

        public static int SwapInt(int value)
        {
            return (int)SwapUint((uint)value);
        }

        public static ushort SwapUshort(ushort value)
        {
            return (ushort)((value >> 8) | (value << 8));
        }

        public static long SwapLong(long value)
        {
            return ((long)SwapUint((uint)value) << 32) | SwapUint((uint)(value >> 32));
        }
    }
}
