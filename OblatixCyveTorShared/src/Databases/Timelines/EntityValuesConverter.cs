using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.Databases.Timelines;

/// <summary>
/// Writes entity values as a JSON object with their names as they are, and reads them back,
/// keeping each value's JSON (dates stay text).
/// </summary>
public class EntityValuesConverter : JsonConverter<EntityValues>
{
    public override void WriteJson(JsonWriter writer, EntityValues? value, JsonSerializer serializer)
    {
        writer.WriteStartObject();
        foreach (var (name, token) in value ?? [])
        {
            writer.WritePropertyName(name);
            (token ?? JValue.CreateNull()).WriteTo(writer);
        }

        writer.WriteEndObject();
    }

    public override EntityValues? ReadJson(JsonReader reader, Type objectType, EntityValues? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        var values = new EntityValues();
        foreach (var property in JObject.Load(reader).Properties())
        {
            values[property.Name] = property.Value.Type == JTokenType.Null ? null : property.Value;
        }

        return values;
    }
}
