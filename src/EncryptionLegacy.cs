/*
 * Encrypts and decrypts strings with TripleDES, returning the ciphertext as Base64. Each
 * constructor derives the key from a SHA1 hash of a key string, resized to the provider's key
 * length. The IV comes from a hash of the empty string, so it is the same for every instance.
 * EncryptData puts SALT_VALUE in front of the text before encrypting, and DecryptData removes that
 * prefix again. Both methods return their input unchanged on any exception, so a caller cannot
 * tell a failure from a result.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SelviRex.Modules.Encryption
{
    public class EncryptionLegacy
    {
        /// <summary>
        /// Holds the key and IV set in the constructor; every later encrypt or decrypt call uses
        /// them, so both sides must use the same key string.
        /// </summary>
        private TripleDESCryptoServiceProvider TripleDes;
        // Standardschlüssel für die Datenverschlüsselung
        // hier kann ein individueller Schlüssel eingegeben werden

        string DEFAULT_KEY;
        // Hier */möglichen!* individuellen SALT Wert angeben um den Schlüssel noch sicherer zu machen
        string SALT_VALUE;

        /// <summary>
        /// Erzeugt eine Instanz der EncryptionLegacy-Klasse mit Key aus der Konstanten DEFAULT_KEY und dem Salt aus der Konstanten SALT_VALUE.
        /// </summary>

        public EncryptionLegacy()
        {
            TripleDes = new TripleDESCryptoServiceProvider();
            DEFAULT_KEY = "<DEFAULT_KEY>";
            SALT_VALUE = "<SALT_VALUE>";

            // With the provider's default 192-bit key, KeySize / 8 is 24, so the 20-byte SHA1 hash
            // is padded with 4 zero bytes.
            TripleDes.Key = TruncateHash(DEFAULT_KEY, TripleDes.KeySize / 8);
            // BlockSize / 8 is 8, so the IV is the first 8 bytes of the hash. Because it never
            // changes, equal plaintexts under one key always give equal ciphertexts.
            TripleDes.IV = TruncateHash("", TripleDes.BlockSize / 8);
        }

        /// <summary>
        /// Erzeugt eine Instanz der EncryptionLegacy-Klasse mit dem übergebenen Key und dem Salt aus der Konstanten SALT_VALUE.
        /// </summary>
        /// <param name="key"></param>
        public EncryptionLegacy(string key)
        {
            TripleDes = new TripleDESCryptoServiceProvider();
            DEFAULT_KEY = "<DEFAULT_KEY>";
            SALT_VALUE = "<SALT_VALUE>";

            // The same derivation as the default constructor, but with the caller's key string, so
            // texts encrypted with one key decrypt correctly only with that key.
            TripleDes.Key = TruncateHash(key, TripleDes.KeySize / 8);
            TripleDes.IV = TruncateHash("", TripleDes.BlockSize / 8);
        }

        /// <summary>
        /// Berechnet aus dem übergebenen Wert einen Schlüssel mit fester Länge
        /// </summary>
        /// <param name="key">Key der aufbereitet werden soll</param>
        /// <param name="length">Länge des zu erstellenden Keys - Passt sich der Längeder im Provider zugelassenen Keys an und kann somit nicht weggelassen werden</param>
        /// <returns>Byte-Array mit generiertem Key</returns>
        private byte[] TruncateHash(string key, int length)
        {
            // Hashes the UTF-16 bytes of the key with SHA1 and then resizes the 20-byte result
            // with Utils.CopyArray. That keeps the leading bytes, cutting off extra ones or
            // filling missing ones with zeros.
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            byte[] keyBytes = Encoding.Unicode.GetBytes(key);
            byte[] hash = sha1.ComputeHash(keyBytes);

            // Hashgröße auf benötigte Länge anpassen
            hash = (byte[])Utils.CopyArray(hash, new byte[length]);

            return hash;
        }

        /// <summary>
        /// Verschlüsselt übergebenen Plain-Text mit dem angegebenen Schlüssel
        /// </summary>
        /// <param name="plaintext">Zu verschlüsselnder Text</param>
        /// <returns>
        /// Bei Fehlverhalten wird plainText zurückgegeben.
        /// </returns>
        public string EncryptData(string plaintext)
        {
            // Any failure, including a null plaintext, falls through to the catch block.
            try
            {
                //Zu verschlüsselnder Data in Byte-Array wandeln
                byte[] buffer = Encoding.Unicode.GetBytes(SALT_VALUE + plaintext);

                //Array für verschlüsselten Text
                System.IO.MemoryStream memstreamIn = new System.IO.MemoryStream();

                //Verschlüsselung starten
                CryptoStream crptStreamIn = new System.Security.Cryptography.CryptoStream(memstreamIn, TripleDes.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
                crptStreamIn.Write(buffer, 0, buffer.Length);
                // FlushFinalBlock writes the padded last block; without it the output would lack
                // its final block and could not be decrypted.
                crptStreamIn.FlushFinalBlock();

                //Verschlüsselten Code zurückgeben
                return Convert.ToBase64String(memstreamIn.ToArray());
            }
            catch (Exception ex)
            {
                // The caller gets the unencrypted text back, with nothing to show that encryption
                // failed.
                return plaintext;
            }
        }

        ///<summary>
        /// Entschlüsselt den übergebenen verschlüsselten Text mit dem angegebenen Schlüssel
        /// </summary>
        /// <param name="EncryptedText">Verschlüsselter Text</param>
        /// <returns>Entschlüsselten Text, bei Fehlern wird jedoch EncryptedText ohne Änderungen zurückgegeben.
        /// </returns>
        public string DecryptData(string EncryptedText)
        {
            // Input that is not Base64, is encrypted under another key, or has bad padding throws
            // and is returned unchanged.
            try
            {
                //Byte-Convertierung des Ausgangstextes
                byte[] buffer = System.Convert.FromBase64String(EncryptedText);

                //Ausgabepuffer für Entschlüsselung
                System.IO.MemoryStream memstreamOut = new System.IO.MemoryStream();

                //Input-Stream wird erstellt
                CryptoStream crptStreamOut = new CryptoStream(memstreamOut, TripleDes.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write);

                // Schreiben der bereits mit dem Salt versehenen, verschlüsselten Daten zum Input-Stream
                crptStreamOut.Write(buffer, 0, buffer.Length);
                // After decoding, the salt is removed only if the text starts with it, compared
                // ordinally; otherwise the whole decrypted text is returned.
                crptStreamOut.FlushFinalBlock();

                //Entschlüsselte Bytes in Text wandeln
                string fullData = System.Text.Encoding.Unicode.GetString(memstreamOut.ToArray());
                //Löscht den Salt aus dem entschlüsselten String heraus
                if (fullData.StartsWith(SALT_VALUE, StringComparison.Ordinal)) fullData = fullData.Substring(SALT_VALUE.Length);

                //Rückgabe der entschlüsselten Daten
                return fullData;
            }
            catch (Exception ex)
            {
                //Bei Fehler wird der Ausgangstext ohne änderung zurückgegeben
                return EncryptedText;
            }
        }
    }
}
