/*
 * Command-line demo that takes a password and a text and round-trips the text three ways. First
 * its UTF-8 bytes are compressed, then encrypted, then restored by undoing both steps. Next it
 * uses the string overloads of Encryption. Last it uses EncryptionLegacy, built once without the
 * password and once with it.
 */
using System;
using System.Text;
using SelviRex.Modules.Encryption;
using SelviRex.Modules.Logging;

class Program
{
    static int Main(string[] args)
    {
        // Exactly two arguments are needed; any other count prints the usage line and exits with
        // code 1.
        if (args.Length != 2)
        {
            Console.WriteLine("usage: mono example/bin/Debug/net48/Example.exe PASSWORD TEXT");
            return 1;
        }
        var logConfig = new LogConfig();
        var compression = new Compression(logConfig);
        var encryption = new Encryption(logConfig, args[0]);

        byte[] sealedBytes = encryption.Encrypt(compression.Compress(Encoding.UTF8.GetBytes(args[1])));
        Console.WriteLine($"compressed and encrypted: {sealedBytes.Length} bytes");
        // Decryption runs before decompression, the reverse of the order used to seal the bytes.
        Console.WriteLine("decrypted and decompressed: " + Encoding.UTF8.GetString(compression.Decompress(encryption.Decrypt(sealedBytes))));

        string encryptedText = encryption.Encrypt(args[1]);
        Console.WriteLine("Encrypt(string): " + encryptedText);
        Console.WriteLine("Decrypt(string): " + encryption.Decrypt(encryptedText));

        foreach (var legacy in new[] { new EncryptionLegacy(), new EncryptionLegacy(args[0]) })
        {
            string legacyText = legacy.EncryptData(args[1]);
            Console.WriteLine($"TripleDES: {legacyText} -> {legacy.DecryptData(legacyText)}");
        }
        return 0;
    }
}
