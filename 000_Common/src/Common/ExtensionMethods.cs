namespace Common
{
    public static class ExtensionMethods
    {
        public enum ByteOffset
        {
            First = 0,
            Second = 1,
            Third = 2,
            Fourth = 3,
        }

        /// <summary>
        /// The byte of value at the offset, counting from the least significant byte.
        /// </summary>
        public static byte GetByte(this int value, int offset)
        {
            return (byte)((value >> (8 * offset)) & 0xFF);
        }

        public static byte GetByte(this int value, ByteOffset offset)
        {
            return GetByte(value, (int)offset);
        }

        public static string FormatString(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
