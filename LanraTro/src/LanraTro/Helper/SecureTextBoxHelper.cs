using System;
using System.Runtime.InteropServices;
using System.Security;

namespace LanraTro
{
    /// <summary>
    /// Takes the characters out of a SecureString and wipes them again.
    /// </summary>
    public static class SecureTextBoxHelper
    {
        /// <summary>
        /// Returns the characters of <paramref name="secureString"/> as a new array; the unmanaged copy is wiped and freed.
        /// </summary>
        public static char[] GetCharArrayOfSecureString(SecureString secureString)
        {
            // The array takes its size from Length, and the BSTR holds that many UTF-16
            // characters, so Copy fills it exactly; an empty SecureString gives an empty array.
            char[] result = new char[secureString.Length];
            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToBSTR(secureString);
                Marshal.Copy(unmanagedString, result, 0, result.Length);
            }
            finally
            {
                // SecureStringToBSTR can throw before it assigns, so the memory is wiped and freed
                // only when a copy was made.
                if (unmanagedString != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(unmanagedString);
                }
            }
            // The caller owns this plain-text copy and should wipe it with ClearArray.
            return result;
        }

        /// <summary>
        /// Overwrites every element of <paramref name="array"/>.
        /// </summary>
        public static void ClearArray(char[] array)
        {
            Array.Clear(array, 0, array.Length);
        }
    }
}
