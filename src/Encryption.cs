/*
 * Encrypts and decrypts data with a key derived from a single password given at construction,
 * using Rijndael with 256-bit blocks in CBC mode and PKCS7 padding. Every encryption draws a fresh
 * random salt and IV, derives a 32-byte key from the password and salt, and returns salt, IV and
 * ciphertext joined in one array. Decryption splits that array in the same order and derives the
 * same key again. The string overloads wrap the byte methods in UTF-8 and Base64, the async
 * methods run the byte methods on a thread-pool task, and failures are logged and rethrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using SelviRex.Modules.Logging;

namespace SelviRex.Modules.Encryption
{
    public class Encryption
    {
        #region Definition
        /// <summary>
        /// Kept for the object's lifetime and fed to key derivation on every call; data encrypted
        /// here needs an instance built with the same password to decrypt.
        /// </summary>
        private readonly string _password;

        // Encryption configuration
        private PaddingMode _paddingMode = PaddingMode.PKCS7;
        /// <summary>
        /// Encrypt and Decrypt both read the mode and padding from these fields, which keeps the
        /// two in step.
        /// </summary>
        private CipherMode _cipherMode = CipherMode.CBC;
        /// <summary>
        /// Key length in bits; KEY_SIZE / 8 = 32 also sets the salt and IV lengths and the offsets
        /// Decrypt uses to split its input.
        /// </summary>
        const int KEY_SIZE = 256;
        /// <summary>
        /// Changing the iteration count means existing ciphertext no longer derives the key it was
        /// made with.
        /// </summary>
        const int DERIVATION_ITERATIONS = 1000;
        /// <summary>
        /// A 256-bit Rijndael block needs a 32-byte IV, which matches the 32 bytes
        /// Generate256BitsOfRandomEntropy returns.
        /// </summary>
        const int BLOCK_SIZE = 256;
        Logger _logger;

        public Encryption(LogConfig LogConfig, string Password)
        {
            _logger = LogConfig.GetLogger();

            // Only null is rejected; any other password is stored as given.
            if (Microsoft.VisualBasic.Information.IsNothing(Password)) throw new ArgumentNullException("Password");
            _password = Password;
        }
        #endregion Definition

        #region Encrypt
        /// <summary>
        /// This function take a plain text byte array and encrypt it.
        /// </summary>
        /// <param name="PlainTextBytes">a byte array of a plain text</param>
        /// <returns>byte[] of encrypted data. The encrypted data includes
        /// the salt and IV (initial vector) used for the encryption process difixed on the config.</returns>
        public async Task<byte[]> EncryptAsync(byte[] PlainTextBytes)
        {
            return await Task.Run(() => Encrypt(PlainTextBytes));
        }

        /// <summary>
        /// This function takes a plain text string, encodes it to byte[], and gives it 
        /// to the Encrypt() function as a param.
        /// </summary>
        /// <param name="PlainText">plain text string for encryption</param>
        /// <returns>the encrypted byte array as a Base64 string</returns>
        public string Encrypt(string PlainText)
        {
            try
            {
                // We encode it to byte[] then encrypt it
                byte[] PlainTextBytes = Encoding.UTF8.GetBytes(PlainText);
                // Example: "hi" becomes 2 UTF-8 bytes, then 32 bytes of ciphertext after padding
                // to one 256-bit block, then 96 bytes with salt and IV, and finally a
                // 128-character Base64 string.
                byte[] Encrypted = Encrypt(PlainTextBytes);
                // Then the encrypted byte[] is written as a Base64 string
                return Convert.ToBase64String(Encrypted);
            }
            catch (Exception E)
            {
                _logger.Error(E);
                throw E;
            }
        }

        /// <summary>
        /// This function take a plain text byte array and encrypt it.
        /// </summary>
        /// <param name="PlainTextBytes">a byte array of a plain text</param>
        /// <returns>byte[] of encrypted data. The encrypted data includes
        /// the salt and IV (initial vector) used for the encryption process difixed on the config.</returns>
        public byte[] Encrypt(byte[] PlainTextBytes)
        {
            try
            {
                // Generate 256 bits of randomness
                byte[] Salt = Generate256BitsOfRandomEntropy();
                // Both values are new on every call, so encrypting the same plaintext twice gives
                // different output.
                byte[] IV = Generate256BitsOfRandomEntropy();

                // Create key to be used for encryption
                // We do that using Rfc2898DeriveBytes method with SHA1 algorithm
                using (Rfc2898DeriveBytes Key = new Rfc2898DeriveBytes(_password, Salt, DERIVATION_ITERATIONS))
                {
                    // 256 / 8 = 32 bytes, a 256-bit key, derived from the password and this call's
                    // salt.
                    byte[] keyBytes = Key.GetBytes(KEY_SIZE / 8);

                    // Cipher configuration 
                    using (var symmetricKey = new RijndaelManaged())
                    {
                        symmetricKey.BlockSize = BLOCK_SIZE;
                        symmetricKey.Mode = _cipherMode; // mode of operation (default CBC)
                        symmetricKey.Padding = _paddingMode; // default PKCS7
                        using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, IV))
                        {
                            using (MemoryStream MemStream = new MemoryStream())
                            {
                                using (CryptoStream CryptoStream = new CryptoStream(MemStream, encryptor, CryptoStreamMode.Write))
                                {
                                    CryptoStream.Write(PlainTextBytes, 0, PlainTextBytes.Length);
                                    // FlushFinalBlock pads and encrypts the last block; without it
                                    // MemStream would miss that block. PKCS7 always adds padding,
                                    // so a 32-byte plaintext yields 64 bytes.
                                    CryptoStream.FlushFinalBlock();
                                    // CipherTextBytes are used to store the result of encryption
                                    var CipherTextBytes = Salt;
                                    // Layout is salt (bytes 0-31), IV (32-63), then ciphertext;
                                    // Decrypt depends on exactly this order and these lengths.
                                    CipherTextBytes = CipherTextBytes.Concat(IV).ToArray();
                                    CipherTextBytes = CipherTextBytes.Concat(MemStream.ToArray()).ToArray();
                                    MemStream.Close();
                                    CryptoStream.Close();

                                    return CipherTextBytes;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception E)
            {
                _logger.Error(E);
                throw E;
            }
        }
        #endregion Encrypt

        #region Decrypt

        /// <summary>
        /// This function takes a byte array that includes an enrypted value plus the salt and IV generated and prepended to the value when encrypted.
        /// We then use it to get the decrypted value. 
        /// </summary>
        /// <param name="CipherTextBytesWithSaltAndIv">a byte array of an encrypted data with salt and IV added as prefix.</param>
        /// <returns>byte[] of decrypted value. This value should not include the salt and IV since we took them out before the decryption process.</returns>
        public async Task<byte[]> DecryptAsync(byte[] CipherTextBytesWithSaltAndIv)
        {
            return await Task.Run(() => Decrypt(CipherTextBytesWithSaltAndIv));
        }

        /// <summary>
        /// This function takes an encrypted value string, reads its bytes from Base64 and extracts the salt and IV along with the text from it. Then decrypt the text.
        /// </summary>
        /// <param name="CipherTextPlainWithSaltAndIv">plain text data representing a byte[] of an encrypted value with the salt and IV added as prefix.</param>
        /// <returns>a decrypted string value.</returns>
        public string Decrypt(string CipherTextPlainWithSaltAndIv)
        {
            try
            {
                // convert the string to byte
                byte[] CipherTextBytesWithSaltAndIv = Convert.FromBase64String(CipherTextPlainWithSaltAndIv);

                // Decrypt
                byte[] Decrypted = Decrypt(CipherTextBytesWithSaltAndIv);

                // Encode the decrypted value to string
                return Encoding.UTF8.GetString(Decrypted);
            }
            catch (Exception E)
            {
                _logger.Error(E);
                throw E;
            }
        }

        /// <summary>
        /// This function takes a byte array that includes an enrypted value plus the salt and IV generated and prepended to the value when encrypted.
        /// We then use it to get the decrypted value. 
        /// </summary>
        /// <param name="CipherTextBytesWithSaltAndIv">a byte array of an encrypted data with salt and IV added as prefix.</param>
        /// <returns>byte[] of decrypted value. This value should not include the salt and IV since we took them out before the decryption process.</returns>
        public byte[] Decrypt(byte[] CipherTextBytesWithSaltAndIv)
        {
            try
            {
                // Get the complete stream of bytes that represent:
                // [32 bytes of Salt] + [32 bytes of IV] + [n bytes of CipherText]

                // Get the saltbytes by extracting the first 32 bytes from the string
                byte[] Salt = CipherTextBytesWithSaltAndIv.Take(KEY_SIZE / 8).ToArray();
                // Get the IV bytes by extracting the next 32 bytes from the string
                byte[] IV = CipherTextBytesWithSaltAndIv.Skip(KEY_SIZE / 8).Take(KEY_SIZE / 8).ToArray();
                // Get the actual cipher value bytes by removing the first 64 bytes from the string
                // which, if you remember, holds salt and IV bytes
                byte[] CipherValueBytes = CipherTextBytesWithSaltAndIv.Skip((KEY_SIZE / 8) * 2).Take(CipherTextBytesWithSaltAndIv.Length - ((KEY_SIZE / 8) * 2)).ToArray();

                // We recreate the derived key to be used for encryption process based on the extracted salt and our defined password
                using (Rfc2898DeriveBytes Key = new Rfc2898DeriveBytes(_password, Salt, DERIVATION_ITERATIONS))
                {
                    // With the same password and salt this reproduces the key Encrypt used.
                    byte[] keyBytes = Key.GetBytes(KEY_SIZE / 8);

                    // We setup the cipher configuration as we defined it at the class level
                    using (var symmetricKey = new RijndaelManaged())
                    {
                        symmetricKey.BlockSize = BLOCK_SIZE;
                        symmetricKey.Mode = _cipherMode;
                        symmetricKey.Padding = _paddingMode;
                        using (var Decryptor = symmetricKey.CreateDecryptor(keyBytes, IV))
                        {
                            using (MemoryStream MemStream = new MemoryStream(CipherValueBytes))
                            {
                                using (CryptoStream CryptoStream = new CryptoStream(MemStream, Decryptor, CryptoStreamMode.Read))
                                {
                                    // Decrypted output is never longer than the ciphertext,
                                    // because padding adds at least one byte, so this buffer is
                                    // always large enough.
                                    byte[] PlainTextBytes = new byte[CipherValueBytes.Length];
                                    int DecryptedByteCount = 0, ReadCount;
                                    // Read may return fewer bytes than requested, so the loop
                                    // keeps reading at the running offset until it returns 0; a
                                    // wrong password or altered data commonly surfaces here as a
                                    // padding error.
                                    while ((ReadCount = CryptoStream.Read(PlainTextBytes, DecryptedByteCount, PlainTextBytes.Length - DecryptedByteCount)) > 0)
                                        DecryptedByteCount += ReadCount;
                                    MemStream.Close();
                                    CryptoStream.Close();
                                    // Only the bytes actually decrypted are returned, dropping the
                                    // unused tail of the buffer.
                                    return PlainTextBytes.Take(DecryptedByteCount).ToArray();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception E)
            {
                _logger.Error(E);
                throw E;
            }
        }
        #endregion Decrypt

        // This function generates a random 256 bits byte[]
        private static byte[] Generate256BitsOfRandomEntropy()
        {
            // The length comes from KEY_SIZE, yet the array also serves as the IV, which works
            // because BLOCK_SIZE equals KEY_SIZE.
            var randomBytes = new byte[KEY_SIZE / 8]; // 32*8 = 256

            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                // Fills the array from the cryptographic random number generator; a new provider
                // is created and disposed on each call.
                rngCsp.GetBytes(randomBytes);
            }

            return randomBytes;
        }
    }
}
