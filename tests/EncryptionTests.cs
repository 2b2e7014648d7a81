/*
 * xUnit tests that pin down the round-trip behaviour of Compression, Encryption and
 * EncryptionLegacy. Each test builds fresh instances from the shared LogConfig and a fixed UTF-8
 * input with non-ASCII letters and repeated digits. They check GZip framing and the layout of
 * sealed bytes, and that a wrong password does not give back the input. They also check Base64
 * text encryption, refusal of a null password, and that the legacy class hands back what it cannot
 * decrypt.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelviRex.Modules.Encryption;
using SelviRex.Modules.Logging;
using Xunit;

namespace Tests
{
    // One class, so the tests that redirect standard error never run side by side.
    public class EncryptionTests
    {
        readonly LogConfig _logConfig = new LogConfig();
        readonly byte[] _input = Encoding.UTF8.GetBytes("Grüße aus dem Test, 0123456789 0123456789 0123456789");

        [Fact]
        public async Task Compress_GivesGZipThatDecompressesToTheInput()
        {
            var compression = new Compression(_logConfig);
            byte[] compressed = compression.Compress(_input);

            // 0x1F 0x8B are the two magic bytes that open every GZip stream.
            Assert.Equal(new byte[] { 0x1F, 0x8B }, compressed.Take(2));
            Assert.Equal(_input, compression.Decompress(compressed));
            Assert.Equal(_input, await compression.DecompressAsync(await compression.CompressAsync(_input)));
        }

        [Fact]
        public void Decompress_OfNonGZip_LogsAndThrows()
        {
            // Standard error is captured so the test can see that the failure was logged; the
            // finally block restores it even if the assertion fails.
            var error = new StringWriter();
            var previous = Console.Error;
            Console.SetError(error);
            try
            {
                Assert.ThrowsAny<Exception>(() => new Compression(_logConfig).Decompress(_input));
            }
            finally
            {
                Console.SetError(previous);
            }
            Assert.Contains("ERROR", error.ToString());
        }

        [Fact]
        public async Task Encrypt_PrependsSaltAndIv_AndDecryptsWithTheSamePasswordOnly()
        {
            var encryption = new Encryption(_logConfig, "pässwort");
            byte[] input = _input.Concat(new byte[3]).ToArray();
            // The input is 54 bytes plus 3 zeros, 57 in all, which fills two 32-byte blocks, so 64
            // bytes of cipher text follow the 64-byte salt and IV.
            byte[] first = encryption.Encrypt(input);
            byte[] second = await encryption.EncryptAsync(input);

            // 32 bytes of salt, 32 of IV, then whole 32-byte blocks of cipher text
            Assert.Equal(64 + 64, first.Length);
            // Two encryptions of the same input must differ in both header and cipher text, so a
            // new salt and IV are expected on every call.
            Assert.NotEqual(first.Take(64), second.Take(64));
            Assert.NotEqual(first.Skip(64), second.Skip(64));

            // exactly the input back, its own trailing zeros too
            Assert.Equal(input, encryption.Decrypt(first));
            Assert.Equal(input, await encryption.DecryptAsync(second));

            byte[] wrong = null;
            // A wrong password may throw CryptographicException or return other bytes; either way
            // wrong is null or differs from the input.
            try { wrong = new Encryption(_logConfig, "anders").Decrypt(first); } catch (System.Security.Cryptography.CryptographicException) { }
            Assert.NotEqual(input, wrong);
        }

        [Fact]
        public void EncryptText_IsBase64_AndDecryptsToExactlyTheText()
        {
            var encryption = new Encryption(_logConfig, "pässwort");
            // The cases cover multi-byte characters, a short text and a trailing NUL that must
            // survive the round trip.
            foreach (string text in new[] { "Grüße, Welt — ✓ 0123456789 0123456789", "kurz", "Null am Ende\0" })
            {
                string encrypted = encryption.Encrypt(text);
                // FromBase64String throws if the result is not valid Base64.
                Convert.FromBase64String(encrypted);
                Assert.Equal(text, encryption.Decrypt(encrypted));
            }
        }

        [Fact]
        public void Encryption_RefusesANullPassword()
        {
            Assert.Throws<ArgumentNullException>(() => new Encryption(_logConfig, null));
        }

        [Fact]
        public void EncryptionLegacy_RoundTrips_AndHandsBackWhatItCannotDecrypt()
        {
            const string text = "Schlüssel für Daten — ✓";
            var byDefault = new EncryptionLegacy();
            var byKey = new EncryptionLegacy("mein Schlüssel");

            string defaultCipher = byDefault.EncryptData(text);
            string keyCipher = byKey.EncryptData(text);
            Assert.NotEqual(text, defaultCipher);
            Assert.NotEqual(defaultCipher, keyCipher);
            Assert.Equal(text, byDefault.DecryptData(defaultCipher));
            Assert.Equal(text, byKey.DecryptData(keyCipher));

            // Text encrypted under another key, or text that is not Base64, comes back unchanged
            // instead of throwing.
            Assert.Equal(keyCipher, byDefault.DecryptData(keyCipher));
            Assert.Equal("not base64 ✓", byKey.DecryptData("not base64 ✓"));
        }
    }
}
