/*
 * Encrypts a string to Base64 text with DES and decrypts it back. Both directions go through
 * Transform, which keys DES with the first eight characters of the key and the fixed IV, then
 * writes the bytes through a CryptoStream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// DES encryption of short values (visit and order IDs) as Base64 text, for query strings.
/// </summary>
public class Encryption64
{
    private static readonly byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

    public string Encrypt(string stringToEncrypt, string sEncryptionKey)
    {
        return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(stringToEncrypt), sEncryptionKey, true));
    }

    public string Decrypt(string stringToDecrypt, string sEncryptionKey)
    {
        try
        {
            return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(stringToDecrypt), sEncryptionKey, false));
        }
        catch (Exception)
        {
            // A key shorter than eight characters, bad Base64 or a wrong key all end here as an
            // empty string.
            return "";
        }
    }

    private static byte[] Transform(byte[] input, string sEncryptionKey, bool encrypt)
    {
        DES des = DES.Create();
        byte[] key = Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
        ICryptoTransform transform = encrypt ? des.CreateEncryptor(key, IV) : des.CreateDecryptor(key, IV);
        MemoryStream ms = new MemoryStream();
        using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
        {
            cs.Write(input, 0, input.Length);
        }
        // This is read after the using block because disposing the CryptoStream writes the final
        // padded block.
        return ms.ToArray();
    }
}
