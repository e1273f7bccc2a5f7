using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES-256-CBC of UTF-8 text, keyed by PBKDF2 of the shared secret. The output is Base64 of the
/// random IV followed by the cipher text.
/// </summary>
public static class Crypto
{
    private static readonly byte[] salt = Encoding.ASCII.GetBytes("MusicRacer.Crypto");

    public static string EncryptStringAES(string plainText, string sharedSecret)
    {
        using (var aes = CreateAes(sharedSecret))
        {
            aes.GenerateIV();
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            byte[] result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            return Convert.ToBase64String(result);
        }
    }

    public static string DecryptStringAES(string cipherText, string sharedSecret)
    {
        byte[] all = Convert.FromBase64String(cipherText);
        if (all.Length < 32) throw new ArgumentException("cipher text too short", nameof(cipherText));
        using (var aes = CreateAes(sharedSecret))
        {
            byte[] plain = aes.DecryptCbc(all.AsSpan(16), all.AsSpan(0, 16));
            return Encoding.UTF8.GetString(plain);
        }
    }

    private static Aes CreateAes(string sharedSecret)
    {
        var aes = Aes.Create();
        aes.Key = Rfc2898DeriveBytes.Pbkdf2(sharedSecret, salt, 1000, HashAlgorithmName.SHA256, 32);
        return aes;
    }
}

namespace crypt
{
    /// <summary>
    /// The format of single values that the game keeps in PlayerPrefs: Crypto's AES under its own
    /// secret.
    /// </summary>
    public static class data
    {
        private const string secret = "crypt.data";

        public static string Encrypt(string value)
        {
            return Crypto.EncryptStringAES(value, secret);
        }

        public static string Decrypt(string value)
        {
            return Crypto.DecryptStringAES(value, secret);
        }
    }
}
