/*
 * Encrypts text with RC4 as uppercase hex: a key schedule permutes a 256-byte table from the UTF-8
 * key, then each text byte is XORed with the next keystream byte.
 */
using System.Text;

/// <summary>
/// RC4 encryption of card data, stored as hex text. The key is the EncKey setting in Web.config.
/// </summary>
public class EncryptionRC4
{
    public string EncKey
    {
        get { return Functions.GetAppSettingValue("EncKey"); }
    }

    public string Encrypt(string text, string key)
    {
        byte[] k = Encoding.UTF8.GetBytes(key);
        byte[] s = new byte[256];
        for (int i = 0; i < 256; i++) s[i] = (byte)i;
        for (int i = 0, j = 0; i < 256; i++)
        {
            j = (j + s[i] + k[i % k.Length]) & 255;
            byte t = s[i]; s[i] = s[j]; s[j] = t;
        }
        StringBuilder hex = new StringBuilder();
        int x = 0, y = 0;
        foreach (byte b in Encoding.UTF8.GetBytes(text))
        {
            x = (x + 1) & 255;
            y = (y + s[x]) & 255;
            byte t = s[x]; s[x] = s[y]; s[y] = t;
            // Each UTF-8 byte becomes two hex digits, so a 16-digit card gives 32 characters, and
            // equal text and key always give equal hex.
            hex.Append((b ^ s[(s[x] + s[y]) & 255]).ToString("X2"));
        }
        return hex.ToString();
    }
}
