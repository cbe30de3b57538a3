/*
 * Stores EncryptionHelper's 32-byte AES key and 16-byte IV as Base64 text files in the data
 * folder, generating random ones when they are absent. Both initializers must run before Encrypt
 * or Decrypt, which throw until they do.
 */
using System.Security.Cryptography;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Shared.Startup;

/// <summary>
/// Loads the encryption key and IV from the data folder, creating them on the first start.
/// </summary>
public static class EncrpytionHelperInitializer
{
    public static void InitializeKey()
    {
        EncryptionHelper.Key = ReadOrCreate("encryption.key", 32);
    }

    public static void InitializeIv()
    {
        EncryptionHelper.Iv = ReadOrCreate("encryption.iv", 16);
    }

    private static byte[] ReadOrCreate(string fileName, int length)
    {
        var path = Path.Combine(HostEnvironment.DataFolder, fileName);

        // An existing file is reused, so values encrypted earlier still decrypt.
        if (File.Exists(path))
        {
            return Convert.FromBase64String(File.ReadAllText(path));
        }

        var bytes = RandomNumberGenerator.GetBytes(length);
        Directory.CreateDirectory(HostEnvironment.DataFolder);
        File.WriteAllText(path, Convert.ToBase64String(bytes));
        return bytes;
    }
}
