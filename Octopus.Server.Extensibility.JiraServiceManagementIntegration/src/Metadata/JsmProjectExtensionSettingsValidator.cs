/*
 * Validates a project's settings JSON for this extension. Settings that don't bind, or that are
 * not change controlled, produce no errors. Otherwise the connection id and the service desk
 * project name are each checked, and any resulting messages are returned.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.Extensibility.ITSM.Core.Validation;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;


namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Metadata;

internal class JsmProjectExtensionSettingsValidator : IProjectExtensionSettingsValidator
{
    public string ExtensionId => JiraServiceManagementIntegrationConfigurationStore.SingletonId;

    public IEnumerable<string> Validate(JToken projectSettingsToken)
    {
        // Deserializes the token into the settings class with Newtonsoft; properties missing from
        // the token keep their default values.
        var projectSettings = projectSettingsToken.ToObject<JsmProjectExtensionSettings>();

        if (projectSettings is null || !projectSettings.ChangeControlled)
        {
            return Enumerable.Empty<string>();
        }

        // Each check returns null when it passes, and WhereNotNull drops those nulls. For example,
        // if both fields are blank, the result holds two messages.
        var errors = new List<string?>()
        {
            ValidateConnection(projectSettings),
            ValidateServiceDeskProjectName(projectSettings)
        };

        return errors.WhereNotNull();
    }

    private string? ValidateConnection(JsmProjectExtensionSettings extensionSettings)
    {
        // An id made only of whitespace counts as missing.
        if (!string.IsNullOrWhiteSpace(extensionSettings.ConnectionId))
        {
            return null;
        }

        return "Jira Service Management connection must be selected.";
    }

    private string? ValidateServiceDeskProjectName(JsmProjectExtensionSettings extensionSettings)
    {
        if (!string.IsNullOrWhiteSpace(extensionSettings.ServiceDeskProjectName))
        {
            return null;
        }

        return "Jira Service Management Service Desk Project must be specified.";
    }
}
