using System;
using System.Security.Cryptography;

namespace ToolControlSystem
{
    /// <summary>
    /// Salted PBKDF2 password hashing, with salts and hashes exchanged as Base64 strings.
    /// </summary>
    public class SaltedHasher
    {
        public const string Salt = "SALT_PLACEHOLDER";
        private const int Iterations = 10000;

        /// <summary>
        /// Generate a cryptograpic salt
        /// </summary>
        public static string GetSalt()
        {
            // 32 random bytes give a 44-character Base64 salt.
            byte[] bytes = new byte[32];
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetBytes(bytes);
                return Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Hash data with a salt
        /// </summary>
        /// <param name="hashee">The data to be hashed</param>
        /// <param name="salt">The salt</param>
        /// <returns>the hash value</returns>
        public static string GetHash(string hashee, string salt)
        {
             // The salt must be valid Base64 or FromBase64String throws; the 20-byte output
             // encodes to 28 Base64 characters.
             return Convert.ToBase64String(new Rfc2898DeriveBytes(hashee, Convert.FromBase64String(salt), Iterations).GetBytes(20));
        }
    }
}
