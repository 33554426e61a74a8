#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

#endregion

namespace LanraTro.Hash
{
    #region Class SHA256Implementation

    /// <summary>
    /// Implementation of <see cref="SHA256"/> class.
    /// </summary>
    public class SHA256Implementation:SHA256
    {
        #region Method GenerateHash

        /// <summary>
        /// Generates hash of provided input.
        /// </summary>
        /// <param name="input">Input which should be hashed with SHA256 algorithm.</param>
        /// <returns>Hash of input.</returns>
        public string GenerateHash(SecureString input)
        {
            // H is reset on every call, so one instance can hash repeatedly. H and W are instance
            // fields, so concurrent calls on one instance would mix their state.
            Initialize();
            char[] charArray = new char[input.Length];
            IntPtr unmanagedString = IntPtr.Zero;

            try
            {
                unmanagedString = Marshal.SecureStringToBSTR(input);
                // Copies input.Length UTF-16 chars. The finally zeroes and frees the BSTR even if
                // the copy throws.
                Marshal.Copy(unmanagedString, charArray, 0, input.Length);
            }
            finally
            {
                if (unmanagedString != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(unmanagedString);
                }
            }

            // Encoding.Unicode is UTF-16 little-endian at 2 bytes per char, so "ab" is hashed as
            // 61 00 62 00. Each copy is zeroed once the next has been built.
            byte[] inputArray = Encoding.Unicode.GetBytes(charArray);
            Array.Clear(charArray, 0, charArray.Length);
            byte[] paddedInput = Padding(inputArray);
            Array.Clear(inputArray, 0, inputArray.Length);
            var chunks = Parse(paddedInput);
            Array.Clear(paddedInput, 0, paddedInput.Length);

            foreach (var chunk in chunks)
            {
                PrepareMessageSchedule(chunk);
                Compress();
                Array.Clear(chunk, 0, chunk.Length);
            }

            return GenerateResultString();
        }

        #endregion

        #region Method Initialize

        /// <summary>
        /// Configures <see cref="SHA256"/> object for calculation.
        /// </summary>
        public override void Initialize()
        {
            // The standard SHA-256 initial hash words.
            H = new UInt32[] { 0x6A09E667, 0xBB67AE85, 0x3C6EF372, 0xA54FF53A, 0x510E527F, 0x9B05688C, 0x1F83D9AB, 0x5BE0CD19 };
        }

        #endregion

        #region Method HashCore

        /// <summary>
        /// This implementation is not supported as it requires to have 2 oparands. 
        /// Use other method for hash calculation.
        /// </summary>
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // The HashAlgorithm route, such as ComputeHash or TransformBlock, ends here. Only
            // GenerateHash computes a result.
            throw new NotSupportedException();
        }

        #endregion

        #region Method HashFinal

        /// <summary>
        /// This implementation is not supported as it requires to have 2 oparands. 
        /// Use other method for hash calculation.
        /// </summary>
        protected override byte[] HashFinal()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Method GetBytes

        /// <summary>
        /// Converts <paramref name="input"/> to its UTF-16 bytes.
        /// </summary>
        private byte[] GetBytes(string input)
        {
            UnicodeEncoding encoding = new UnicodeEncoding();
            return encoding.GetBytes(input);
        }

        #endregion

        #region Method ROTR

        /// <summary>
        /// Rotates bits of provided number to right by <paramref name="n"/> bits.
        /// </summary>
        private UInt32 ROTR(Int32 n, UInt32 x)
        {
            // n is between 2 and 25 at every call here, so neither shift reaches 32.
            return (x >> n) | (x << (32 - n));
        }

        #endregion

        #region Method SHFR

        /// <summary>
        /// Shifts bit of provided number to right to <paramref name="n"/> bits.
        /// </summary>
        private UInt32 SHFR(Int32 n, UInt32 x)
        {
            return x >> n;
        }

        #endregion

        #region Method Sigma1

        private UInt32 Sigma1(UInt32 x)
        {
            // The message schedule function used on W[t-2]. Sigma0 below is used on W[t-15].
            return ROTR(17, x) ^ ROTR(19, x) ^ SHFR(10, x);
        }

        #endregion

        #region Method Sigma0

        private UInt32 Sigma0(UInt32 x)
        {
            return ROTR(7, x) ^ ROTR(18, x) ^ SHFR(3, x);
        }

        #endregion

        #region Method Sum1

        private UInt32 Sum1(UInt32 x)
        {
            // Round function on e. Sum0 below is the round function on a.
            return ROTR(6, x) ^ ROTR(11, x) ^ ROTR(25, x);
        }

        #endregion

        #region Method Sum0

        private UInt32 Sum0(UInt32 x)
        {
            return ROTR(2, x) ^ ROTR(13, x) ^ ROTR(22, x);
        }

        #endregion

        #region Method Ch

        /// <summary>
        /// Check if there is a bit in @y that corresponds to a flipped bit in @x. 
        /// If so, that bit will be flipped from @z. If no bits in (x & y) are flipped, 
        /// It will simply return @z.
        /// </summary>
        /// <remarks>commonly written as ch(x, y, z) = (x AND y) XOR ((NOT x) AND z)</remarks>
        private UInt32 Ch(UInt32 e, UInt32 f, UInt32 g)
        {
            // Each bit of e selects the bit from f where it is 1 and from g where it is 0.
            return (e & f) ^ (~e & g);
        }

        #endregion

        #region Method Maj

        /// <summary>
        /// In cryptography, the majority function is the function Maj(x, y, z) 
        /// that returns the one of the values of its input that appears at least twice. 
        /// Because the inputs A, B, C are defined as being 32 bits, the output will also 
        /// be 32 bits. Each output bit depends only on the bits in the same position in 
        /// the input, making the bitwise definition of this function: Maj(x, y, z) = (x 
        /// AND y) OR (x AND z) OR (y AND z).
        /// </summary>
        private UInt32 Maj(UInt32 a, UInt32 b, UInt32 c)
        {
            // The XOR of the pairwise ANDs equals the OR form, because each bit is 1 exactly when
            // at least two inputs have it.
            return (a & b) ^ (a & c) ^ (b & c);
        }

        #endregion

        #region Method Padding

        /// <summary>
        /// Prepares <paramref name="inputArray"/> for calculations.
        /// </summary>
        private byte[] Padding(byte[] inputArray)
        {
            // The output length is a multiple of 64: the input, then 0x80, zeros, and an 8-byte
            // bit length. An input of 10 bytes becomes 64, 56 bytes become 128, and 0 bytes become
            // 64.
            var quotient = inputArray.Length / 64;
            int diff;
            if (inputArray.Length < 56 + 64 * quotient)
            {
                diff = 56 + 64 * quotient - (inputArray.Length);
            }
            else
            {
                diff = 120 + 64 * quotient - (inputArray.Length);
            }

            var array = new Byte[diff + 8];
            array[0] = 0x80;
            // The length in bits: 10 bytes give 80.
            Int64 n = inputArray.Length << 3;

            // Written big-endian into the last 8 bytes.
            array[diff++] = (Byte)(n >> 56);
            array[diff++] = (Byte)(n >> 48);
            array[diff++] = (Byte)(n >> 40);
            array[diff++] = (Byte)(n >> 32);
            array[diff++] = (Byte)(n >> 24);
            array[diff++] = (Byte)(n >> 16);
            array[diff++] = (Byte)(n >> 8);
            array[diff] = (Byte)(n);
            // diff now indexes the last byte, hence the + 1.
            byte[] output = new byte[inputArray.Length + diff + 1];
            Array.Copy(inputArray, 0, output, 0, inputArray.Length);
            Array.Copy(array, 0, output, inputArray.Length, array.Length);

            return output;
        }

        #endregion

        #region Method Parse

        /// <summary>
        /// Divides <paramref name="inputArray"/> to chunks.
        /// </summary>
        private IEnumerable<byte[]> Parse(byte[] inputArray)
        {
            IList<byte[]> result = new List<byte[]>();
            // Padding guarantees a multiple of 64, so every copy reads a full block.
            for (Int32 i = 0; i < inputArray.Length; i += 64)
            {
                var messageBlock = new Byte[64];
                Array.Copy(inputArray, i, messageBlock, 0, 64);
                result.Add(messageBlock);
            }

            return result;
        }

        /// <summary>
        /// Extraxts {16 words} message block to an array of 64 words with 32 bits.
        /// </summary>
        private void PrepareMessageSchedule(Byte[] messageBlock)
        {
            Int32 num = 0;
            for (Int32 t = 0; t < 16; t++)
            {
                // Big-endian words: bytes 01 02 03 04 give 0x01020304.
                W[t] = (UInt32)(messageBlock[num++] << 24 | (messageBlock[num++] & 0xff) << 16
                         | (messageBlock[num++] & 0xff) << 8 | (messageBlock[num++] & 0xff));
            }

            for (Int32 t = 16; t < 64; t++)
            {
                // UInt32 additions wrap modulo 2^32, as the algorithm needs.
                W[t] = Sigma1(W[t - 2]) + W[t - 7] + Sigma0(W[t - 15]) + W[t - 16];
            }
        }

        #endregion

        #region Method Compress

        private void Compress()
        {
            UInt32 a = H[0];
            UInt32 b = H[1];
            UInt32 c = H[2];
            UInt32 d = H[3];
            UInt32 e = H[4];
            UInt32 f = H[5];
            UInt32 g = H[6];
            UInt32 h = H[7];
            UInt32 t1, t2;

            for (Int32 t = 0; t < 64; t++)
            {
                // One of 64 rounds, each with its own constant K[t] and schedule word W[t]. The
                // sums wrap modulo 2^32.
                t1 = h + Sum1(e) + Ch(e, f, g) + K[t] + W[t];
                t2 = Sum0(a) + Maj(a, b, c);
                h = g;
                g = f;
                f = e;
                e = d + t1;
                d = c;
                c = b;
                b = a;
                a = t1 + t2;
            }

            // The state carries into the next chunk, and after the last chunk it is the hash.
            H[0] += a;
            H[1] += b;
            H[2] += c;
            H[3] += d;
            H[4] += e;
            H[5] += f;
            H[6] += g;
            H[7] += h;
        }

        #endregion

        #region Method GenerateResultString

        /// <summary>
        /// Generates string from last hash bytes.
        /// </summary>
        /// <returns>String of last hash bytes.</returns>
        protected string GenerateResultString()
        {
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < 8; i++)
            {
                // Each word is written big-endian as two uppercase hex digits per byte, 64
                // characters in all.
                result.Append(String.Format("{0:X2}", (Byte)(H[i] >> 24)));
                result.Append(String.Format("{0:X2}", (Byte)(H[i] >> 16)));
                result.Append(String.Format("{0:X2}", (Byte)(H[i] >> 8)));
                result.Append(String.Format("{0:X2}", (Byte)(H[i])));
            }

            return result.ToString();
        }

        /// <summary>
        /// Generates bytes from last hash.
        /// </summary>
        /// <returns>Last hash as bytes.</returns>
        public byte[] GenerateResultBytes()
        {
            // The same 32 bytes in the same order as the string.
            List<Byte> outputList = new List<Byte>();

            for (int i = 0; i < 8; i++)
            {
                outputList.Add((Byte)(H[i] >> 24));
                outputList.Add((Byte)(H[i] >> 16));
                outputList.Add((Byte)(H[i] >> 8));
                outputList.Add((Byte)(H[i]));
            }

            return outputList.ToArray();
        }

        #endregion

        /// <summary>
        /// The standard SHA-256 round constants, one per round.
        /// </summary>
        private UInt32[] K = {
                               0x428a2f98, 0x71374491, 0xb5c0fbcf, 0xe9b5dba5, 0x3956c25b, 0x59f111f1, 0x923f82a4, 0xab1c5ed5,
                               0xd807aa98, 0x12835b01, 0x243185be, 0x550c7dc3, 0x72be5d74, 0x80deb1fe, 0x9bdc06a7, 0xc19bf174,
                               0xe49b69c1, 0xefbe4786, 0x0fc19dc6, 0x240ca1cc, 0x2de92c6f, 0x4a7484aa, 0x5cb0a9dc, 0x76f988da,
                               0x983e5152, 0xa831c66d, 0xb00327c8, 0xbf597fc7, 0xc6e00bf3, 0xd5a79147, 0x06ca6351, 0x14292967,
                               0x27b70a85, 0x2e1b2138, 0x4d2c6dfc, 0x53380d13, 0x650a7354, 0x766a0abb, 0x81c2c92e, 0x92722c85,
                               0xa2bfe8a1, 0xa81a664b, 0xc24b8b70, 0xc76c51a3, 0xd192e819, 0xd6990624, 0xf40e3585, 0x106aa070,
                               0x19a4c116, 0x1e376c08, 0x2748774c, 0x34b0bcb5, 0x391c0cb3, 0x4ed8aa4a, 0x5b9cca4f, 0x682e6ff3,
                               0x748f82ee, 0x78a5636f, 0x84c87814, 0x8cc70208, 0x90befffa, 0xa4506ceb, 0xbef9a3f7, 0xc67178f2
                           };

        private UInt32[] H;

        /// <summary>
        /// Reused for every chunk and fully overwritten each time.
        /// </summary>
        private UInt32[] W = new UInt32[64];
    }

    #endregion
}
