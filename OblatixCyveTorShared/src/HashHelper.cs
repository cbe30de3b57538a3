using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Shared;

public static class HashHelper
{
    /// <summary>
    /// The SHA-256 hash of the text (UTF-8), in Base64.
    /// </summary>
    public static string GetHashAsBase64String(this string value) => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(value)));

    /// <summary>
    /// The SHA-256 hash of an icon's bytes, in hexadecimal: the same icon gives the same hash.
    /// </summary>
    public static string GetIconHash(byte[] icon) => Convert.ToHexString(SHA256.HashData(icon));
}
