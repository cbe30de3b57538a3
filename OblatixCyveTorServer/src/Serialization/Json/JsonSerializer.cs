/*
 * Wraps Newtonsoft.Json so that every serialize and deserialize call in the server uses the shared
 * JsonSettings.Default options, which keeps the output and the parsing consistent for all callers.
 */
using Oblatix.CyveTor.Shared.Json;
using Newtonsoft.Json;
using System;

namespace Oblatix.CyveTor.Server.Serialization.Json
{
    public static class JsonSerializer
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, JsonSettings.Default);
        }

        /// <summary>
        /// This non-generic overload is for when the target type is only known at run time.
        /// </summary>
        public static object Deserialize(string value, Type type)
        {
            return JsonConvert.DeserializeObject(value, type, JsonSettings.Default);
        }

        public static T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value, JsonSettings.Default);
        }
    }
}
