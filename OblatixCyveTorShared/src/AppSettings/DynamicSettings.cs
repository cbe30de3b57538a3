using System.Collections;
using System.Collections.Immutable;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// An immutable set of settings: key to JSON value. Keys ignore case; a null value removes the key,
/// so the layer below (in the end the default) applies again.
/// </summary>
public class DynamicSettings : IEnumerable<KeyValuePair<string, JToken>>
{
    internal static readonly JsonSerializer Serializer = JsonSerializer.Create(JsonSettings.Default);

    private readonly ImmutableDictionary<string, JToken> _values;

    public DynamicSettings()
        : this(ImmutableDictionary.Create<string, JToken>(StringComparer.OrdinalIgnoreCase))
    {
    }

    private DynamicSettings(ImmutableDictionary<string, JToken> values)
    {
        _values = values;
    }

    public static DynamicSettings FromJson(JObject json)
    {
        return new DynamicSettings(json.Properties()
            .Where(p => p.Value.Type != JTokenType.Null)
            .Aggregate(new DynamicSettings()._values, (values, p) => values.SetItem(p.Name, p.Value)));
    }

    public JObject ToJson() => new(_values.OrderBy(kv => kv.Key).Select(kv => new JProperty(kv.Key, kv.Value)));

    public bool TryGetValue(string key, out JToken value) => _values.TryGetValue(key, out value!);

    public T Get<T>(string key)
    {
        return _values.TryGetValue(key, out var value) ? value.ToObject<T>(Serializer)! : default!;
    }

    public DynamicSettings Update(string key, object? value)
    {
        return value == null
            ? new DynamicSettings(_values.Remove(key))
            : new DynamicSettings(_values.SetItem(key, value as JToken ?? JToken.FromObject(value, Serializer)));
    }

    /// <summary>
    /// Sets the value, or removes the key when the value equals the default, so only values that
    /// differ from the defaults are kept.
    /// </summary>
    public DynamicSettings UpdateOrNull(string key, object? value, DynamicSettings defaults)
    {
        var token = value == null ? null : value as JToken ?? JToken.FromObject(value, Serializer);
        return defaults.TryGetValue(key, out var defaultValue) && JToken.DeepEquals(defaultValue, token)
            ? Update(key, null)
            : Update(key, token);
    }

    /// <summary>
    /// The values of this set with those of the other on top.
    /// </summary>
    public DynamicSettings Merge(DynamicSettings over)
    {
        return over._values.IsEmpty ? this : new DynamicSettings(_values.SetItems(over._values));
    }

    public IEnumerator<KeyValuePair<string, JToken>> GetEnumerator() => _values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
