/*
 * Checks a stored, AES-encrypted license against this machine and the current time. The
 * constructor reads a hardware ID from WMI; Validate decrypts the saved key into an
 * AuthenticationKeyLicense and requires a matching ID and an unexpired date, and EncryptLicense
 * produces a key in the same format.
 */
using System;
using System.Management;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Rentenia.Properties;

namespace Rentenia.Models;

public readonly record struct AuthenticationKeyLicense(
    string HardwareId,
    DateTime ExpireDateTime);

internal class SerialKeyManager : ISerialKeyManager
{
    private readonly ILogger _logger;
    private readonly IAesOperation _aesOperation;
    public string HardwareId { get; } = string.Empty;

    private const string AesKey = "REPLACE_WITH_32_CHARACTER_AESKEY";

    public SerialKeyManager(ILogger logger, IAesOperation aesOperation)
    {
        _logger = logger;
        _aesOperation = aesOperation;

        using var searcher = new ManagementObjectSearcher("select UUID from Win32_ComputerSystemProduct");
        var collection = searcher.Get();
        foreach (var wmiObject in collection)
        {
            foreach (var p in wmiObject.Properties)
            {
                _logger.LogInformation("{name} = {value}", p.Name, p.Value);
                // Every property of every returned object is assigned in turn, so the last value
                // enumerated is the one kept.
                HardwareId = (string)p.Value;
            }
        }
    }

    public bool Validate()
    {
        var encryptedValue = Settings.Default.AuthenticationKey;
        _logger.LogInformation("AuthenticationKey present = {value}", !string.IsNullOrEmpty(encryptedValue));
        // Decryption runs before the try block, so an exception it throws reaches the caller and
        // the stored key is not cleared.
        var decryptedString = _aesOperation.DecryptString(AesKey, encryptedValue);

        try
        {
            var license = JsonSerializer.Deserialize<AuthenticationKeyLicense>(decryptedString);

            if (!string.Equals(HardwareId, license.HardwareId))
            {
                throw new Exception("Hardware ID mismatch");
            }

            // Compared with local time, so a license expiring at midnight fails from that moment
            // on this machine's clock.
            if (license.ExpireDateTime < DateTime.Now)
            {
                throw new Exception("Auth key expired");
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Cannot decrypt auth key");
        }

        // Reached only after a parse, mismatch or expiry failure; the invalid key is wiped so it
        // is not reused.
        Settings.Default.AuthenticationKey = string.Empty;
        return false;
    }

    /// <summary>
    /// Serializes the license to JSON and encrypts it with the same key Validate decrypts with.
    /// </summary>
    public string EncryptLicense(AuthenticationKeyLicense license) =>
        _aesOperation.EncryptString(AesKey, JsonSerializer.Serialize(license));
}
