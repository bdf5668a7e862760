/*
 * Encrypts strings to Base64 text with AES and decrypts them back, using a caller-supplied text
 * key and the same fixed 16-byte IV in both directions. Only output of EncryptString made with the
 * same key is expected to decrypt. Both methods log any exception and return an empty string
 * instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;

namespace Rentenia.Models;

class AesOperation : IAesOperation
{
    private ILogger _logger;
    
    public AesOperation(ILogger logger)
    {
        _logger = logger;
    }
    
    public string EncryptString(string key, string plainText)
    {
        try
        {
            byte[] iv = new byte[16];
            byte[] array;

            using (Aes aes = Aes.Create())
            {
                // The UTF-8 bytes of key must be 16, 24 or 32 long. A 32-character ASCII key gives
                // AES-256, while any other length throws here, and the method then returns an
                // empty string.
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = iv;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }

                        // This is read only after disposing the writer has closed the crypto
                        // stream and flushed the final padded block. For example, "hello" (5
                        // bytes) pads to 16 bytes, which is 24 Base64 characters.
                        array = memoryStream.ToArray();
                    }
                }
            }

            return Convert.ToBase64String(array);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Encrypt failed");
            return string.Empty;
        }

    }
    
    public string DecryptString(string key, string cipherText)
    {
        try
        {
            byte[] iv = new byte[16];
            // Invalid Base64 throws here. Failures return an empty string, and so does decrypting
            // an encrypted empty plaintext, so callers cannot tell the two apart by the result.
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = iv;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream(buffer))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(cryptoStream))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Decrypt failed");
            return string.Empty;
        }
    }
}
