/*
 * Converts between JSON text and JObject.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.ExportSet;

internal static class ISerializationExtensionMethods
{
    public static JObject ParseJson(this string jsonString)
    {
        // Date-like strings stay strings, so saving writes them back unchanged; JObject.Load
        // throws when the text is not an object.
        using (var stringReader = new StringReader(jsonString))
        using (var jsonReader = new JsonTextReader(stringReader) {DateParseHandling = DateParseHandling.None})
        {
            return JObject.Load(jsonReader);
        }
    }

    public static string ToJsonString(this JObject jObject)
    {
        return jObject.ToString(Formatting.Indented);
    }
}
