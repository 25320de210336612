/*
 * Wraps AES so the download and update programs encrypt and decrypt with the same settings. Each
 * public method builds a fresh Aes object and takes an encryptor or decryptor from it. It then
 * hands that object to Transform, which streams the whole buffer through once and returns the
 * result.
 */
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// AES加解密，download与update共用（CBC，PKCS7）
/// </summary>
static class AES_Crypt
{
    public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
    {
        using (Aes aes = Aes.Create())
        {
            return Transform(data, aes.CreateEncryptor(key, iv));
        }
    }

    public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv, PaddingMode? padding = null)
    {
        using (Aes aes = Aes.Create())
        {
            if (padding != null)
            {
                aes.Padding = padding.Value;
            }
            return Transform(data, aes.CreateDecryptor(key, iv));
        }
    }

    private static byte[] Transform(byte[] data, ICryptoTransform transform)
    {
        using (transform)
        using (MemoryStream ms = new MemoryStream())
        {
            // The inner using must end before ToArray so that the final padded block is written.
            // With PKCS7, 5 input bytes give 16 output bytes, and empty input still encrypts to
            // one 16-byte block.
            using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
            {
                cs.Write(data, 0, data.Length);
            }
            return ms.ToArray();
        }
    }
}
