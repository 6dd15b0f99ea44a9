using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.Features.ExtensionSettings;

/// <summary>
/// Reads one extension's entry from a project's or environment's extension settings, whether it
/// was saved as the settings type itself or as its JSON.
/// </summary>
static class ExtensionSettingsReader
{
    public static TSettings? Read<TSettings>(IEnumerable<ExtensionSettingsValues> extensionSettings, string extensionId) where TSettings : class
        => extensionSettings.FirstOrDefault(s => s.ExtensionId == extensionId)?.Values switch
        {
            null => null,
            TSettings settings => settings,
            JToken json => json.ToObject<TSettings>(),
            var other => JObject.FromObject(other).ToObject<TSettings>()
        };
}
