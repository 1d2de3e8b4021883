/*
 * Copies a SecureString into an ordinary string through unmanaged memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Common
{
    public static class SecureStringExtensions
    {
        /// <summary>
        /// The plain text a SecureString holds (empty for null)
        /// </summary>
        public static string SecureStringToString(this SecureString value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                // Zeroes and frees the unmanaged copy even when reading it throws; the returned
                // string itself lives in managed memory.
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
