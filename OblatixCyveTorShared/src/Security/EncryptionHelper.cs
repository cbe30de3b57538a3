using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Shared.Security;

/// <summary>
/// Encrypts secrets kept in settings and user records (AES). The same text always encrypts to the
/// same value, so an encrypted secret can be compared with a stored one.
/// </summary>
public static class EncryptionHelper
{
    public static byte[]? Key { get; set; }

    public static byte[]? Iv { get; set; }

    public static string? Encrypt(string? value)
    {
        if (value == null)
        {
            return null;
        }

        using var aes = Create();
        return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(value), Iv!));
    }

    public static string? Decrypt(string? value)
    {
        if (value == null)
        {
            return null;
        }

        using var aes = Create();
        return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(value), Iv!));
    }

    private static Aes Create()
    {
        if (Key == null || Iv == null)
        {
            throw new InvalidOperationException("The encryption key is not initialized.");
        }

        var aes = Aes.Create();
        aes.Key = Key;
        return aes;
    }
}
