using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Shared.SystemInformation;

/// <summary>
/// What a client tells of the device it runs on, as named values ("environmentId", "deviceName",
/// …); the environment id identifies the device.
/// </summary>
[JsonConverter(typeof(Converter))]
public class SystemEnvironment : IEnumerable<KeyValuePair<string, string>>
{
    private readonly Dictionary<string, string> _values = new(StringComparer.OrdinalIgnoreCase);

    public string this[string key]
    {
        get => _values.GetValueOrDefault(key);
        set => _values[key] = value;
    }

    public string EnvironmentId => this["environmentId"];

    public string? ApplicationVersion => this["applicationVersion"];

    public string? DeviceSystemName => this["deviceSystemName"];

    public void Add(string key, string value) => _values[key] = value;

    /// <summary>
    /// The environment the program runs in: the given one with the program's name and version.
    /// </summary>
    public static SystemEnvironment CreateCurrent(SystemInfo systemInfo, SystemEnvironment environment)
    {
        var current = new SystemEnvironment { { "applicationName", systemInfo.ApplicationName }, { "applicationVersion", systemInfo.ApplicationVersionString } };
        environment.Each(v => current.Add(v.Key, v.Value));
        return current;
    }

    /// <summary>
    /// From the object that a client of protocol version 2 sends (JSON object or expando).
    /// </summary>
    public static SystemEnvironment CreateFromLegacy(object legacyEnvironment)
    {
        var environment = new SystemEnvironment();
        foreach (var property in JObject.FromObject(legacyEnvironment).Properties())
        {
            environment.Add(property.Name, property.Value.Type == JTokenType.Null ? null : property.Value.ToString());
        }

        return environment;
    }

    public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Written as a JSON object of its values.
    /// </summary>
    private class Converter : JsonConverter<SystemEnvironment>
    {
        public override void WriteJson(JsonWriter writer, SystemEnvironment? value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value?._values);
        }

        public override SystemEnvironment? ReadJson(JsonReader reader, Type objectType, SystemEnvironment? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var values = serializer.Deserialize<Dictionary<string, string>>(reader);
            if (values == null)
            {
                return null;
            }

            var environment = new SystemEnvironment();
            values.ToList().ForEach(kv => environment.Add(kv.Key, kv.Value));
            return environment;
        }
    }
}
