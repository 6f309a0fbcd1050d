/*
 * Encrypts and decrypts strings with Triple DES, producing and taking Base64 text. Both methods
 * take the key from bytes 80 to 103 and the IV from bytes 100 to 107 of the assembly's public key,
 * so a string only decrypts in a build signed with the same key, and that key must hold at least
 * 108 bytes or Array.Copy throws. Text is converted as UTF-16 on both sides, and null input is
 * treated as empty.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

internal static class StringCipher
{
    internal static String Encrypt(string sourceString)
    {
        TripleDES cryptoServiceProvider = TripleDES.Create();

        byte[] pubKey = typeof(StringCipher).Assembly.GetName().GetPublicKey();

        byte[] key = new byte[24];
        Array.Copy(pubKey, 80, key, 0, 24);
        byte[] iv = new byte[8];
        Array.Copy(pubKey, 100, iv, 0, 8);

        ICryptoTransform cryptoTransform = cryptoServiceProvider.CreateEncryptor(key, iv);

        MemoryStream memoryStream = new MemoryStream();
        CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);

        byte[] input = Encoding.Unicode.GetBytes(sourceString ?? String.Empty);
        cryptoStream.Write(input, 0, input.Length);
        // FlushFinalBlock writes the padded last block; without it the trailing bytes would be
        // missing from memoryStream.
        cryptoStream.FlushFinalBlock();

        byte[] output = new byte[memoryStream.Length];
        // The whole stream is copied out from position 0 before the streams are disposed.
        memoryStream.Position = 0;
        memoryStream.Read(output, 0, output.Length);

        memoryStream.Dispose();
        cryptoStream.Dispose();
        cryptoTransform.Dispose();

        String result = Convert.ToBase64String(output);
        
        return result;
    }

    internal static String Decrypt(string sourceString)
    {
        byte[] bytes = Convert.FromBase64String((sourceString ?? String.Empty));

        TripleDES cryptoServiceProvider = TripleDES.Create();

        byte[] pubKey = typeof(StringCipher).Assembly.GetName().GetPublicKey();

        byte[] key = new byte[24];
        Array.Copy(pubKey, 80, key, 0, 24);
        byte[] iv = new byte[8];
        Array.Copy(pubKey, 100, iv, 0, 8);

        ICryptoTransform cryptoTransform = cryptoServiceProvider.CreateDecryptor(key, iv);

        MemoryStream memoryStream = new MemoryStream();
        memoryStream.Write(bytes, 0, bytes.Length);
        memoryStream.Position = 0;
        CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read);

        // Decryption never yields more bytes than the ciphertext, so a buffer of twice its length
        // has room for the whole plaintext.
        byte[] output = new byte[bytes.Length * 2];

        int readed = 0, count;
        // CryptoStream may return data in pieces, so reading continues until it reports 0 bytes;
        // readed then holds the plaintext length.
        while ((count = cryptoStream.Read(output, readed, output.Length - readed)) > 0)
            readed += count;

        memoryStream.Dispose();
        cryptoStream.Dispose();
        cryptoTransform.Dispose();

        // Only the bytes read are decoded, leaving out the unused end of the buffer.
        String result = Encoding.Unicode.GetString(output, 0, readed);
        return result;
    }
}
