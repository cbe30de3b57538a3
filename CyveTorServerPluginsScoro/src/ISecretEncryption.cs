using Oblatix.CyveTor.Shared.Security;

namespace CyveTor.Server.Plugins.Scoro;

/// <summary>
/// Hides the Scoro secrets (the API key and the users' tokens) in the stored settings.
/// </summary>
public interface ISecretEncryption
{
    string Encrypt(string value);

    string Decrypt(string value);
}

/// <summary>
/// The secrets encrypted with the server's key, as the server keeps its own.
/// </summary>
public class ServerKeyEncryption : ISecretEncryption
{
    public string Encrypt(string value) => EncryptionHelper.Encrypt(value)!;

    public string Decrypt(string value) => EncryptionHelper.Decrypt(value)!;
}
