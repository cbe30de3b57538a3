using System.Collections;

namespace Oblatix.CyveTor.Shared.SystemInformation;

/// <summary>
/// What a client tells of the device it runs on, as named values ("environmentId", "deviceName",
/// …); the environment id identifies the device.
/// </summary>
public class SystemEnvironment : IEnumerable<KeyValuePair<string, string>>
{
    private readonly Dictionary<string, string> _values = new(StringComparer.OrdinalIgnoreCase);

    public string this[string key]
    {
        get => _values.GetValueOrDefault(key);
        set => _values[key] = value;
    }

    public string EnvironmentId => this["environmentId"];

    public void Add(string key, string value) => _values[key] = value;

    public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
