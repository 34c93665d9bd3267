/*
 * Copies a SecureString into an ordinary string through unmanaged Unicode memory. That memory is
 * zeroed and freed in the finally block, even when the copy throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Zennoro.Extensions
{
    public static class SecureStringExtension
    {
        public static string ToUnicodeString(this SecureString source)
        {
            IntPtr pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(source);
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
