/*
 * Extension helpers that copy a SecureString into unmanaged BSTR memory. One builds an ordinary
 * managed string from that copy, and the other compares two secure strings. Both free the
 * unmanaged memory in finally blocks, so it is released even if reading throws.
 */
namespace ToolControlGUI.Shared {
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    public static class SecureStringConverter {
        /// <summary>
        /// Convert securestring into readable string.  A wrapper for marshalling unmanaged memory.
        /// </summary>
        /// <param name="value">the securestring</param>
        /// <returns>A readable string</returns>
        public static string SecureStringToString(this SecureString value) {
            // The returned string is a normal managed copy. Here the BSTR is freed with FreeBSTR,
            // not with the zeroing variant that IsEqualTo uses.
            IntPtr valuePtr = Marshal.SecureStringToBSTR(value);
            try {
                return Marshal.PtrToStringBSTR(valuePtr);
            }
            finally {
                Marshal.FreeBSTR(valuePtr);
            }
        }

        /// <param name="ss1">first secure string</param>
        /// <param name="ss2">second secure string</param>
        /// <returns>True if first matches second</returns>
        public static bool IsEqualTo(this SecureString ss1, SecureString ss2) {
            IntPtr bstr1 = IntPtr.Zero;
            IntPtr bstr2 = IntPtr.Zero;
            try {
                bstr1 = Marshal.SecureStringToBSTR(ss1);
                bstr2 = Marshal.SecureStringToBSTR(ss2);
                // The four bytes just before a BSTR hold its length in bytes, not in characters,
                // so the loop compares raw bytes. For example, two three-character strings both
                // report 6, and all six bytes are compared one at a time.
                int length1 = Marshal.ReadInt32(bstr1, -4);
                int length2 = Marshal.ReadInt32(bstr2, -4);
                if (length1 == length2) {
                    for (int x = 0; x < length1; ++x) {
                        byte b1 = Marshal.ReadByte(bstr1, x);
                        byte b2 = Marshal.ReadByte(bstr2, x);
                        if (b1 != b2) {
                            return false;
                        }
                    }
                }
                else {
                    return false;
                }
                return true;
            }
            finally {
                // The Zero checks cover a throw in the second SecureStringToBSTR, when only bstr1
                // was allocated. ZeroFreeBSTR clears the contents before freeing the memory.
                if (bstr2 != IntPtr.Zero) {
                    Marshal.ZeroFreeBSTR(bstr2);
                }
                if (bstr1 != IntPtr.Zero) {
                    Marshal.ZeroFreeBSTR(bstr1);
                }
            }
        }
    }
}
