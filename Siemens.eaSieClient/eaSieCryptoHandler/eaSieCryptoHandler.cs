using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;

namespace Siemens.eaSieCryptoHandler
{
    /// <summary>
    /// Implements a CryptoHandler object to serve as a wrapper around .NET´s cryptographic algorithms.
    /// </summary>
    public class CryptoHandler : IDisposable
    {
        /// <summary>
        /// The next two variables holding the members of this class regarding the cryptographic algorithms. 
        /// The first one represents a SHA256 algorithm that is used to calculated the hash of a secret. The second one is the salt 
        /// that is used to improve the security of the SHA256 algorithm.
        /// </summary>

        readonly SHA256CryptoServiceProvider? sha256Handler;
        /// <summary>
        /// This salt is shared by all instances and appended after the text bytes, so changing it
        /// changes every stored hash.
        /// </summary>
        private static byte[] m_Salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");
        #region Constructors

        /// <summary>
        /// basic constructor creating only an object of the SHA256-Algorithmus
        /// </summary>
        /// <returns>New instance of object</returns>     
        public CryptoHandler()
        {
            this.sha256Handler = new SHA256CryptoServiceProvider();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a hash from the input text using the SHA256 algorithm and the predefined salt as a string object.
        /// </summary>
        /// <param name="text">String data that need to be hashed</param>
        /// <exception cref="EaSieCryptoException">Is thrown when a problem occours while hashing the input text.</exception>
        /// <returns>Hash in form of a string object</returns>
        public string CalculateSHA256HashAsString(string text)
        {
            // Returns lowercase hex, 64 characters for the 32-byte digest. Null or empty text
            // throws EaSieCryptoException.
            string hashValue = string.Empty;
            var bSecretHash = CalculateSHA256Hash(text);
            // CalculateSHA256Hash throws rather than returning null, so bSecretHash is always set
            // here.
            hashValue = ByteArrayToString(bSecretHash!);
            return hashValue;
        }

        /// <summary>
        /// Creates a hash from the input text using the SHA256 algorithm and the predefined salt as a byte array.
        /// </summary>
        /// <param name="text">The text that needs to be hashed.</param>
        /// <exception cref="EaSieCryptoException">Is thrown when a problem occours while hashing the input text.</exception>
        /// <returns>Hash in form of a byte array.</returns>
        public byte[] CalculateSHA256Hash(string text)
        {
            byte[] hash;

            // A null result means empty text or an empty salt, and that case throws below instead
            // of hashing.
            var mergedPlainDataAndSalt = CreateToHashByteArray(text, m_Salt);

            if (mergedPlainDataAndSalt != null)
            {
                try
                {
                    hash = sha256Handler!.ComputeHash(mergedPlainDataAndSalt);
                }
                catch (Exception ex) when (
                ex is System.ArgumentNullException or
                       ObjectDisposedException)
                {
                    // Covers use after Dispose, which surfaces as ObjectDisposedException from the
                    // provider.
                    throw new EaSieCryptoException("SHA256 Algorithm failed to created hash");
                }
            }
            else
            {
                throw new EaSieCryptoException("PlainData and/or Salt cannot be merged");
            }

            return hash;
        }

        /// <summary>
        /// This method compares two binary hashes to each other.
        /// </summary>
        /// <param name="hash1">First hash to compare in form of a byte array.</param>
        /// <param name="hash2">Second hash to compare in form of a byte array.</param>
        /// <returns>True on match and False if the hashes are different.</returns>
        public bool CompareBinaryHashes(byte[] hash1, byte[] hash2)
        {
            bool isSameHash = false;
            // Null on either side, or differing lengths, give false without comparing bytes.
            if ((hash1 != null) && (hash2 != null))
            {
                if (hash1.Length == hash2.Length)
                {
                isSameHash = System.Linq.Enumerable.SequenceEqual(hash1, hash2);
                }
            }

            return isSameHash;
        }

        /// <summary>
        /// This method compares two hashes in form of a string data type.
        /// </summary>
        /// <param name="hash1">First hash to compare in form of a string object.</param>
        /// <param name="hash2">Second hash to compare in form of a string object.</param>
        /// <returns>True on match and False if the hashes are different or empty.</returns>
        public bool CompareStringHashes(string? hash1, string? hash2)
        {
            bool isSameHash = false;
            // Two null or empty strings count as different. The ordinal comparison is
            // case-sensitive, so "AB" does not match the lowercase "ab" produced here.
            if (!string.IsNullOrEmpty(hash1) && !string.IsNullOrEmpty(hash2))
            {
                if (string.CompareOrdinal(hash1, hash2) == 0)
                {
                    isSameHash = true;
                }
            }

            return isSameHash;
        }

        #endregion

        #region Private Methods

       private string ByteArrayToString(byte[] barray)
       {
           // Bytearray to string conversion from the MSDN Article
           // "How to Create a Hash Value by Using C#" to determine whether
           // the same password was entered, compare the hash values of the
           // two passwords instead of comparing the passwords themselves.
           StringBuilder sb = new StringBuilder(barray.Length * 2);
           // Each byte becomes two lowercase hex digits in invariant culture, e.g. 10 becomes
           // "0a".
           foreach (byte b in barray)
           {
               sb.AppendFormat(CultureInfo.InvariantCulture, "{0:x2}", b);
           }
           return sb.ToString();
       }

        /// <summary>
        /// Internal method to create a byte array from a string and a certain salt.
        /// </summary>
        /// <param name="text">Input text as string object that need to be merged</param>
        /// <param name="salt">Salt that are used to be merged with the text.</param>
        /// <returns>byte array consiting of the input text and the salt.</returns>
        public static byte[] CreateToHashByteArray(string text, byte[] salt)
        {
            byte[]? mergedByteArray = null;

            // Returns null when the text is null or empty, or the salt is null or empty.
            if (!string.IsNullOrEmpty(text) && ((salt != null) && (salt.Length > 0)))
            {
                byte[] plainTextData = System.Text.Encoding.UTF8.GetBytes(text);
                // Text bytes come first and the salt after, so "abc" with an n-byte salt gives 3 +
                // n bytes, with the salt starting at index 3. UTF-8 makes "é" two bytes.
                mergedByteArray = new byte[plainTextData.Length + salt.Length];
                Array.Copy(plainTextData, mergedByteArray, plainTextData.Length);
                Array.Copy(salt, 0, mergedByteArray, plainTextData.Length, salt.Length);
            }

            return mergedByteArray!;
        }
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Clear runs before Dispose. With no finalizer, the provider is released only
                    // by an explicit Dispose.
                    sha256Handler!.Clear();
                    sha256Handler.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
