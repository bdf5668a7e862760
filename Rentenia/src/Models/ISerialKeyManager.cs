/*
 * Declares license handling: validation, a hardware id, and encryption of a license to a string.
 */
namespace Rentenia.Models;

public interface ISerialKeyManager
{
    bool Validate();
    string HardwareId { get; }
    string EncryptLicense(AuthenticationKeyLicense license);
}
