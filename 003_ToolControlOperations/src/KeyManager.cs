/*
 * Saves a string encrypted with hybrid encryption: a fresh AES-256 CBC key encrypts the data, and
 * that key is itself encrypted with an RSA public key using OAEP SHA-512 padding. The RSA key is
 * read as XML from the file that FileTypesLocator finds for FileTypes.DeviceKey. Both
 * SaveEncryptedFile and the Base64 string overload of EncryptKey go through the byte overload,
 * which loads that key on every call.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;

namespace ToolControlOperations
{
    public class KeyManager
    {
        /// <summary>
        /// OAEP with SHA-512 costs 2*64+2 = 130 bytes, so a 2048-bit key can encrypt at most
        /// 256-130 = 126 bytes in one call; a 32-byte AES key fits.
        /// </summary>
        protected static readonly RSAEncryptionPadding mPaddingType = RSAEncryptionPadding.OaepSHA512;

        public static string EncryptKey(string keyString)
        {
            // Encoding.ASCII turns any non-ASCII character into '?', so only ASCII input comes
            // back unchanged after decryption.
            return Convert.ToBase64String(EncryptKey(Encoding.ASCII.GetBytes(keyString)));
        }

        protected static byte[] EncryptKey(byte[] keyBytes)
        {
            using (var rsaPublic = RsaPublic())
            {
                return rsaPublic.Encrypt(keyBytes, mPaddingType);
            }
        }

        protected static RSA RsaLoadFromFile(FileTypes keyFileType)
        {
            // FromXmlString below replaces this new key with the key held in the file.
            var rsa = RsaNew();
            var keyFileLocator = new FileTypesLocator(keyFileType);
            using (var sr = new StreamReader(keyFileLocator.FullPath))
            {
                rsa.FromXmlString(sr.ReadToEnd());
                sr.Close();
            }
            return rsa;
        }

        protected static RSA RsaPublic()
        {
            // Encrypt needs only the modulus and exponent, so the key file may hold just the
            // public part.
            return RsaLoadFromFile(FileTypes.DeviceKey);
        }

        protected static RSA RsaNew()
        {
            return new RSACng(2048);
        }

        protected static SymmetricAlgorithm GetSymmetric()
        {
            // A new AesCng creates a random key and IV, so each call yields a fresh key.
            return new AesCng
            {
                KeySize = 256, // in bits
                BlockSize = 128, // in bits
                Mode = CipherMode.CBC
            };
        }

        // Saves a string encrypted with a new symmetric key (4-byte key and IV lengths, the RSA-encrypted key, the IV, followed by the encrypted bytes)
        public static void SaveEncryptedFile(string theString, string outFile)
        {
            using (var algorithm = GetSymmetric())
            {
                var keyEncrypted = EncryptKey(algorithm.Key);

                byte[] lenK = new byte[4];
                byte[] lenIV = new byte[4];

                int lKey = keyEncrypted.Length;
                // BitConverter writes in machine byte order, so a reader must use the same order;
                // with a 2048-bit RSA key lKey is 256, and lenIv is 16.
                lenK = BitConverter.GetBytes(lKey);
                int lenIv = algorithm.IV.Length;
                lenIV = BitConverter.GetBytes(lenIv);

                // Write the following to the FileStream
                // for the encrypted file (outFs):
                // - length of the key
                // - length of the IV
                // - encrypted key
                // - the IV
                // - and encrypted File contents
                using (var outFs = new FileStream(outFile, FileMode.Create))
                {
                    outFs.Write(lenK, 0, 4);
                    outFs.Write(lenIV, 0, 4);
                    outFs.Write(keyEncrypted, 0, lKey);
                    outFs.Write(algorithm.IV, 0, lenIv);

                    // encrypt the string to the file
                    using (var encryptor = algorithm.CreateEncryptor())
                    {
                        using (var cs = new CryptoStream(outFs, encryptor, CryptoStreamMode.Write))
                        {
                            // 128 bits / 8 = 16 bytes per chunk, so a 40-byte string is written as
                            // 16, 16 and 8 bytes.
                            var blockBytes = algorithm.BlockSize / 8;
                            var innerBytes = new byte[blockBytes];
                            var stringBytes = Encoding.ASCII.GetBytes(theString);
                            var index = 0;
                            while (index < stringBytes.Length)
                            {
                                var bytesToCopy = Math.Min(blockBytes, theString.Length - index);
                                Array.Copy(stringBytes, index, innerBytes, 0, bytesToCopy);
                                cs.Write(innerBytes, 0, bytesToCopy);
                                index += blockBytes;
                            }
                            // The default PKCS7 padding is added here, so 40 plaintext bytes
                            // become 48 ciphertext bytes.
                            cs.FlushFinalBlock();
                            cs.Close();
                        }
                    }
                    outFs.Close();
                }
            }
        }

    }
}
