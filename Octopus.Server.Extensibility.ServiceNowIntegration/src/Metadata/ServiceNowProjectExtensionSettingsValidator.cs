/*
 * Checks a project's ServiceNow settings JSON and returns error messages. Validate deserializes
 * the token and returns no errors unless the project is change controlled. Otherwise it runs the
 * connection and transition checks and drops the null results, so only failure messages remain.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.Extensibility.ITSM.Core.Validation;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Metadata;

internal class ServiceNowProjectExtensionSettingsValidator : IProjectExtensionSettingsValidator
{
    public string ExtensionId => "servicenow-integration";
       
    public IEnumerable<string> Validate(JToken projectSettingsToken)
    {
        var projectExtensionSettings = projectSettingsToken.ToObject<ServiceNowProjectExtensionSettings>();

        // Also returns no errors when the token deserializes to null.
        if (projectExtensionSettings is not { ChangeControlled: true })
        {
            return [];
        }

        return new List<string?>
        {
            ValidateConnection(projectExtensionSettings),
            ValidateAutomaticStateTransition(projectExtensionSettings)
        }.WhereNotNull();
    }

    string? ValidateConnection(ServiceNowProjectExtensionSettings extensionSettings) 
        => string.IsNullOrWhiteSpace(extensionSettings.ConnectionId)
            ? "ServiceNow connection must be selected."
            : null;

    /// <summary>
    /// Passes when a template name is given or the target is None. For example, a target other than
    /// None with a blank or whitespace template name fails.
    /// </summary>
    string? ValidateAutomaticStateTransition(ServiceNowProjectExtensionSettings extensionSettings) 
        => !string.IsNullOrWhiteSpace(extensionSettings.StandardChangeTemplateName) || extensionSettings.AutomaticStateTransitionTarget == StateTransitionTarget.None 
            ? null
            : "A standard change template name must be specified in order to enable Automatic Transition.";
}
