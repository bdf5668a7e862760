/*
 * Declares string encryption and decryption with a caller-supplied key, with the ciphertext passed
 * as a string.
 */
namespace Rentenia.Models;

public interface IAesOperation
{
    string EncryptString(string key, string plainText);
    string DecryptString(string key, string cipherText);
}
