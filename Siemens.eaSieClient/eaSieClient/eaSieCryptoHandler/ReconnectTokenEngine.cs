using Siemens.eaSieCryptoHandler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Siemens.eaSieClient.eaSieClient.eaSieCryptoHandler
{
    /// <summary>
    /// Builds and checks reconnect tokens. A token is the SHA-512 of a salted raw array of client
    /// name and user name. It may be prefixed with an 8-byte timestamp.
    /// </summary>
    public class ReconnectTokenEngine
    {
        private const int LengthOfSalt = 64;
        private const int SizeOfADate = 8;
        private byte[] Salt;
        public ReconnectTokenEngine()
        {
        }
        public byte[] GetRandomSalt()
        {
            // Returns the salt from the last GenerateNewRandomSalt call. It is null before the
            // first call.
            return Salt;
        }

        public byte[] GenerateToken(string clientname, string username, byte[] salt)
        {
            // An empty name, or a salt that is not exactly 64 bytes, gives an empty array instead
            // of an exception. Only a failed raw array throws.
            if (!string.IsNullOrEmpty(clientname) && !string.IsNullOrEmpty(username)
                && salt != null && salt.Length == LengthOfSalt)
            {
                byte[] hash;
                byte[] hashRaw = CryptoHandler.CreateToHashByteArray(clientname + username, salt);
                if (hashRaw != null)
                {
                    using (var sha512 = new SHA512CryptoServiceProvider())
                    {
                        // The result is always 64 bytes.
                        hash = sha512.ComputeHash(hashRaw);
                    }
                    return hash;
                }
                throw new EaSieCryptoException("Could not create raw array for token creation");
            }
            return new byte[0];
        }
        /// <summary>
        /// This function generate a hash with timestamp and returns them as base64 coded string.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public string GenerateTokenWithTimeStamp(byte[] token)
        {
            if (token != null && token.Length > 0)
            {
                // Layout: 8 bytes of DateTime.ToBinary in machine byte order, then the token. A
                // 64-byte token gives 72 bytes, which is 96 Base64 characters.
                return Convert.ToBase64String(BitConverter.GetBytes(DateTime.UtcNow.ToBinary())
                    .Concat(token)
                    .ToArray());
            }
            return string.Empty;
        }

        public byte[] ConvertTokenStringToByteArray(string token)
        {
            if (!string.IsNullOrEmpty(token))
            {
                // Text that is not valid Base64 throws FormatException.
                return Convert.FromBase64String(token);
            }
            return new byte[0];
        }
        /// <summary>
        /// This function extracts the actual token from a given token.
        /// This token needs to be concatenated with a timestamp in the following format
        /// ['timestamp','signed token']. The timestamp needs to be a binary DateTime value
        /// of the format long.
        /// </summary>
        /// <paramref name="tokenWithTimeStamp">
        /// a byte array containing a token with a concatenated timestamp
        /// </paramref>
        public byte[] GetTokenFromTimeStampToken(byte[] tokenWithTimeStamp)
        {
            byte[] actualToken = new byte[0];
            if (tokenWithTimeStamp != null && tokenWithTimeStamp.Length > 0)
            {
                List<byte> bytes = new List<byte>();
                // The first 8 timestamp bytes are skipped. An input of 8 bytes or fewer gives an
                // empty array.
                for (int i = SizeOfADate; i < tokenWithTimeStamp.Length; i++)
                {
                    bytes.Add(tokenWithTimeStamp[i]);
                }
                actualToken = bytes.ToArray();
            }

            return actualToken;
        }
        /// <summary>
        /// This function extracts the timestamp from a given token
        /// This timestamp is a part of the token and needs to be concatenated
        /// in the following format ['timestamp', 'signed token']. The timestamp needs to be
        /// a binary DateTime value of the format long.
        /// </summary>
        /// <paramref name="tokenWithTimeStamp">
        /// a byte array containing a token with a concatenated timestamp
        /// </paramref>
        public DateTime GetTimeStampFromToken(byte[] tokenWithTimeStamp)
        {
            if (tokenWithTimeStamp != null && tokenWithTimeStamp.Length > 0)
            {
                DateTime timeStamp;
                try
                {
                    // Reads the first 8 bytes. A shorter input, or a value FromBinary rejects,
                    // throws ArgumentException.
                    timeStamp = DateTime.FromBinary(BitConverter.ToInt64(tokenWithTimeStamp, 0));
                }
                catch (ArgumentException)
                {
                    // The default DateTime marks an unreadable timestamp, the same value that
                    // empty input gives.
                    timeStamp = new DateTime();
                }
                return timeStamp;
            }
            return new DateTime();
        }
        public byte[] GenerateNewRandomSalt()
        {
            Salt = new byte[LengthOfSalt];
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                // Every byte of the salt is in the range 1 to 255.
                rngCsp.GetNonZeroBytes(Salt);
            }
            return Salt;
        }

        public bool ValidateTokens(byte[] ownToken, byte[] receivedToken)
        {
            bool tokensAreEqual = false;
            // Null or different lengths count as unequal without comparing content.
            if (ownToken != null && receivedToken != null && ownToken.Length == receivedToken.Length)
            {
                tokensAreEqual = ownToken.SequenceEqual(receivedToken);
            }
            return tokensAreEqual;
        }

        public string ByteArrayToBase64Strin(byte[] barray)
        {
            return Convert.ToBase64String(barray);
        }

        public bool ValidateTokens(string clientname, string username, byte[] salt, byte[] ownToken)
        {
            bool result = false;
            // Recomputes the token from the names and salt. Bad input gives an empty token, and
            // then the result is always false.
            byte[] token = GenerateToken(clientname, username, salt);
            if (token != null && token.Count() > 0)
            {
                result = ValidateTokens(ownToken, token);
            }
            return result;
        }

        public bool CompareStringHashes(string hash1, string hash2)
        {
            bool hashesAreEqual = false;
            // An empty or null value on either side counts as unequal, even when both are empty.
            if (!string.IsNullOrEmpty(hash1) && !string.IsNullOrEmpty(hash2))
            {
                if (string.CompareOrdinal(hash1, hash2) == 0)
                {
                    hashesAreEqual = true;
                }
            }
            return hashesAreEqual;
        }
    }
}
