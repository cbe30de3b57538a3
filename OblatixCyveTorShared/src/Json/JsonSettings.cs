using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Oblatix.CyveTor.Shared.Json;

/// <summary>
/// The JSON conventions of the server: camel-cased names and enums written as their names.
/// </summary>
public static class JsonSettings
{
    public static JsonSerializerSettings Default { get; } = Apply(new JsonSerializerSettings());

    public static JsonSerializerSettings Apply(JsonSerializerSettings settings)
    {
        settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        settings.Converters.Add(new StringEnumConverter());
        return settings;
    }
}
