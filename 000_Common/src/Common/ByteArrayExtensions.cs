using System;

namespace Common
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// The bytes as hex pairs separated by spaces, e.g. "0A FF 00".
        /// </summary>
        public static string ToHexString(this byte[] bytes)
        {
            return bytes == null ? string.Empty : BitConverter.ToString(bytes).Replace('-', ' ');
        }
    }
}
