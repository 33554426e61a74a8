using System.Security;
using LanraTro;

namespace SafeLib.Data
{
    /// <summary>
    /// A password of a safe, kept as a SecureString.
    /// </summary>
    public class Password
    {
        /// <summary>
        /// Starts as an empty SecureString until SetSecureText replaces it.
        /// </summary>
        private SecureString _secureText = new SecureString();

        public Password(Safe owner)
        {
            Owner = owner;
        }

        public Safe Owner { get; private set; }

        public void SetSecureText(SecureString secureText)
        {
            // The previous SecureString is disposed before it is replaced. Only a copy of
            // secureText is kept, so the caller still owns and disposes the one it passed.
            _secureText.Dispose();
            _secureText = secureText.Copy();
        }

        /// <summary>
        /// Returns the characters of the password; the caller wipes them with SecureTextBoxHelper.ClearArray.
        /// </summary>
        public char[] GetCharArray()
        {
            return SecureTextBoxHelper.GetCharArrayOfSecureString(_secureText);
        }
    }
}
