/*
 * Encrypts and decrypts strings with AES under one key derived, when the shared encryptor is
 * built, from a fixed passphrase and salt. Encrypt puts a fresh random IV ahead of the cipher text
 * and base64-encodes both; Decrypt splits the IV off the front again, so both must share key and
 * layout.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BraviNo.FS.BraviNoHost.Common
{
    public interface IAESEncryptor
    {
        string Encrypt(string plain);
        string Decrypt(string cipher);
    }

    /// <summary>
    /// Stored passwords are kept AES-encrypted: base64 of a random IV followed by the cipher text.
    /// An empty or null text stays empty.
    /// </summary>
    public static class StringEncryptionOps
    {
        /// <summary>
        /// A static property initializer, so the costly key derivation runs once per process.
        /// </summary>
        public static IAESEncryptor encryptor { get; } = new AesEncryptor();

        sealed class AesEncryptor : IAESEncryptor
        {
            static readonly byte[] Salt = Encoding.UTF8.GetBytes("BraviNo.Rest.Settings");
            readonly byte[] key;

            internal AesEncryptor()
            {
                using (var derive = new Rfc2898DeriveBytes("BraviNo.Rest stored credentials", Salt, 10000))
                {
                    // 32 bytes make an AES-256 key; the 10000 rounds set the cost of the single
                    // derivation.
                    key = derive.GetBytes(32);
                }
            }

            public string Encrypt(string plain)
            {
                if (string.IsNullOrEmpty(plain))
                {
                    return "";
                }
                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    // A new IV per call makes equal texts encrypt differently; it is written first
                    // so Decrypt can read it back.
                    aes.GenerateIV();
                    using (var stream = new MemoryStream())
                    {
                        stream.Write(aes.IV, 0, aes.IV.Length);
                        using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            var bytes = Encoding.UTF8.GetBytes(plain);
                            crypto.Write(bytes, 0, bytes.Length);
                        }
                        // The inner using has ended here, which flushed the last padded block;
                        // e.g. a 5-byte text gives 16 IV bytes plus one 16-byte block, 32 bytes,
                        // 44 base64 characters.
                        return Convert.ToBase64String(stream.ToArray());
                    }
                }
            }

            public string Decrypt(string cipher)
            {
                if (string.IsNullOrEmpty(cipher))
                {
                    return "";
                }
                var all = Convert.FromBase64String(cipher);
                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    // BlockSize is 128 bits, so the first 16 bytes are the IV; a decoded text
                    // shorter than that makes Array.Copy throw.
                    var iv = new byte[aes.BlockSize / 8];
                    Array.Copy(all, iv, iv.Length);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        var plain = decryptor.TransformFinalBlock(all, iv.Length, all.Length - iv.Length);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
        }
    }
}
