using Newtonsoft.Json;

namespace Octopus.Shared.Configuration;

public static class JsonSerialization
{
    /// <summary>
    /// A new settings object on each call, so callers may change theirs freely.
    /// </summary>
    public static JsonSerializerSettings GetDefaultSerializerSettings() => new();
}
