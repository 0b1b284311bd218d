/*
 * Stores an access code as a fresh salt followed by its salted hash in one string, and checks a
 * candidate code by splitting that string back apart and rehashing the candidate with the same
 * salt.
 */
using System.Management;
using System.Security.Cryptography;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Parameters
{
    public static class DeviceServiceAccessHelper
    {
        private static readonly int mSaltLength = 44; // Determined experimentaly (Avoid recalculation)

        public static string GetSaltAndHash(string accessCode)
        {
            string salt = SaltedHasher.GetSalt();
            string hash = SaltedHasher.GetHash(accessCode, salt);
            // Salt goes first so Verify can cut it off at a fixed offset.
            return salt + hash;
        }

        public static bool Verify(string accessCodeCandidate, string accessCodeSaltAndHash)
        {
            if (string.IsNullOrWhiteSpace(accessCodeCandidate) || string.IsNullOrWhiteSpace(accessCodeSaltAndHash))
                return false;

            // Assumes every salt from SaltedHasher.GetSalt is exactly mSaltLength characters; a
            // stored string shorter than that makes Substring throw instead of returning false.
            string salt = accessCodeSaltAndHash.Substring(0, mSaltLength);
            string hash = accessCodeSaltAndHash.Substring(mSaltLength, accessCodeSaltAndHash.Length - mSaltLength);
            string verification = SaltedHasher.GetHash(accessCodeCandidate, salt);
            return hash == verification;
        }
    }
}
