/*
 * Checks SHA256Implementation against fixed digests and against the framework's SHA-256, passing
 * the text in as a SecureString. Expected values are uppercase hex of the UTF-16 little-endian
 * bytes. GenerateResultBytes is called only after GenerateHash, because it returns the digest of
 * the last hashed input.
 */
using System.Linq;
using System.Security;
using System.Text;
using LanraTro.Hash;
using Xunit;

namespace Tests
{
    public class HashTests
    {
        /// <summary>
        /// Builds a SecureString one character at a time. It is internal so other test classes can
        /// reuse it.
        /// </summary>
        internal static SecureString Secure(string text)
        {
            var secureString = new SecureString();
            foreach (char c in text)
            {
                secureString.AppendChar(c);
            }
            return secureString;
        }

        private static string SystemHash(string text)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                // Encoding.Unicode is UTF-16 little-endian, so each char gives two bytes. "X2"
                // gives two uppercase hex digits per byte, the same format GenerateHash is
                // compared in.
                return string.Concat(sha.ComputeHash(Encoding.Unicode.GetBytes(text)).Select(b => b.ToString("X2")));
            }
        }

        [Fact]
        public void GenerateHashGivesTheSha256OfTheUtf16Bytes()
        {
            var sha = new SHA256Implementation();

            Assert.Equal("13E228567E8249FCE53337F25D7970DE3BD68AB2653424C7B8F9FD05E33CAEDF", sha.GenerateHash(Secure("abc")));
            // Empty input still yields a full digest rather than an empty string.
            Assert.Equal("E3B0C44298FC1C149AFBF4C8996FB92427AE41E4649B934CA495991B7852B855", sha.GenerateHash(Secure("")));
        }

        [Fact]
        public void GenerateHashMatchesTheFrameworkOverSeveralBlocksAndPaddingEdges()
        {
            var sha = new SHA256Implementation();
            // 80 bytes take two blocks; 28 and 32 characters (56 and 64 bytes) are where the padding needs a block of its own.
            foreach (var length in new[] { 40, 28, 32 })
            {
                // The 'p' run plus three characters makes the text exactly length chars, or 2 ×
                // length bytes, e.g. 40 chars give 80 bytes. The ä and € make sure non-ASCII
                // characters are hashed as their UTF-16 code units.
                var text = new string('p', length - 3) + "w\u00e4\u20ac";
                Assert.Equal(SystemHash(text), sha.GenerateHash(Secure(text)));
            }
        }

        [Fact]
        public void GenerateResultBytesGivesTheLastHashAsBytes()
        {
            var sha = new SHA256Implementation();
            var hash = sha.GenerateHash(Secure("abc"));

            // No input is given here; the bytes belong to the "abc" hash just made.
            var bytes = sha.GenerateResultBytes();

            // 32 bytes is the 256-bit digest, the same value as the 64 hex characters compared
            // next.
            Assert.Equal(32, bytes.Length);
            Assert.Equal(hash, string.Concat(bytes.Select(b => b.ToString("X2"))));
        }
    }
}
