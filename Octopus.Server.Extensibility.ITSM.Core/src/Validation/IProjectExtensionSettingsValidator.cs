/*
 * Validates one extension's project settings JSON and returns validation error messages for that
 * extension id.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Octopus.Server.Extensibility.ITSM.Core.Validation;

public interface IProjectExtensionSettingsValidator
{
    string ExtensionId { get; }
    IEnumerable<string> Validate(JToken projectSettingsToken);
}
