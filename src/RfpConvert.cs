namespace Elmerex.FlashProgrammer
{
    /// <summary>
    /// Reads multi-byte values out of a byte array. Bytes past the end of the array read as 0, so
    /// the last cell of a memory view may be partly filled.
    /// </summary>
    internal static class RfpConvert
    {
        /// <summary>
        /// The 4-byte value that starts at data[index].
        /// </summary>
        public static uint ByteToUInt(byte[] data, bool isBigEndian, int index)
        {
            return ByteToValue(data, isBigEndian, index, 4);
        }

        /// <summary>
        /// The 2-byte value that starts at data[index].
        /// </summary>
        public static ushort ByteToUShort(byte[] data, bool isBigEndian, int index)
        {
            return (ushort)ByteToValue(data, isBigEndian, index, 2);
        }

        private static uint ByteToValue(byte[] data, bool isBigEndian, int index, int size)
        {
            uint value = 0;
            for (int i = 0; i < size; i++)
            {
                uint b = index + i < data.Length ? data[index + i] : 0u;
                value |= b << (8 * (isBigEndian ? size - 1 - i : i));
            }
            return value;
        }
    }
}
