using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Oblatix.CyveTor.Shared.Json;

/// <summary>
/// The JSON conventions of the server: camel-cased names, enums written as their names, and
/// System.Text.Json values written as the JSON they hold.
/// </summary>
public static class JsonSettings
{
    public static JsonSerializerSettings Default { get; } = Apply(new JsonSerializerSettings());

    public static JsonSerializerSettings Apply(JsonSerializerSettings settings)
    {
        settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        settings.Converters.Add(new StringEnumConverter());
        settings.Converters.Add(new JsonElementConverter());
        return settings;
    }

    private class JsonElementConverter : JsonConverter<System.Text.Json.JsonElement>
    {
        public override bool CanRead => false;

        public override void WriteJson(JsonWriter writer, System.Text.Json.JsonElement value, JsonSerializer serializer) => writer.WriteRawValue(value.GetRawText());

        public override System.Text.Json.JsonElement ReadJson(JsonReader reader, Type objectType, System.Text.Json.JsonElement existingValue, bool hasExistingValue, JsonSerializer serializer) =>
            throw new NotSupportedException();
    }
}
