/*
 * Serializes any value, null included, to JSON with the shared settings.
 */
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Shared;

public static class JsonExtensions
{
    public static string ToJson(this object? value) => JsonConvert.SerializeObject(value, JsonSettings.Default);
}
