/*
 * Builds the project-level settings form for the integration: each call to GetPropertyMetadata
 * returns three property definitions, a boolean switch and two required string fields that depend
 * on that switch. The connection field's choices come from the configuration store, keyed by
 * connection id with the connection name as the label, so the saved value is the id. The same
 * store instance goes to the base class and is kept here for option lookups.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Server.Extensibility.Extensions.Model.Projects;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;
using Octopus.Server.Extensibility.Metadata;


namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Metadata;

/// <summary>
/// Project settings metadata with a change-controlled switch, a connection picker and a service
/// desk project field.
/// </summary>
internal class JsmProjectExtensionSettingsMetadata : JsmMetadataBase, IContributeProjectSettingsMetadata
{
    /// <summary>
    /// Used only to list connections for the picker; it is the same instance the base constructor
    /// receives.
    /// </summary>
    private readonly IJiraServiceManagementIntegrationConfigurationStore configStore;

    public JsmProjectExtensionSettingsMetadata(
        IJiraServiceManagementIntegrationConfigurationStore configStore) : base(configStore)
    {
        this.configStore = configStore;
    }

    /// <summary>
    /// Builds a new list on each call, so changes a caller makes to it do not carry into later
    /// results. With stored connections a named "Prod" and b named "Test", the picker offers Prod
    /// and Test and saves "a" or "b". An empty store gives an empty picker while the field is still
    /// required.
    /// </summary>
    protected override List<PropertyMetadata> GetPropertyMetadata()
    {
        // The connection and service desk fields apply only while the change-controlled value is
        // true.
        var changeControlledPropertyApplicability = new PropertyApplicability(
            PropertyApplicabilityMode.ApplicableIfSpecificValue,
            ChangeControlledPropertyMetadataName)
        {
            DependsOnPropertyValue = true
        };

        // Options are read again on every metadata request, so new connections appear without a
        // restart.
        var connections = configStore.GetConnections();

        // Duplicate connection ids would make ToDictionary throw.
        var connectionOptions = connections.ToDictionary(k => k.Id, v => v.ConnectionName);

        // The service desk field uses a literal name, while the other two take their names from
        // base-class constants.
        return [
            new PropertyMetadata
            {
                // The applicability object above refers to this same constant, which ties the two
                // dependent fields to this switch.
                Name = ChangeControlledPropertyMetadataName,
                Type = "bool",
                DisplayInfo = new DisplayInfo
                {
                    Label = "Change Controlled",
                    Description = "If enabled, deployments from this project to change controlled environments will create or require a change request and wait for approval before deployments can continue.",
                    ExtendedDescription = "Define which environments are change controlled in each environment’s settings."
                }
            },
            new PropertyMetadata
            {
                Name = ConnectionIdPropertyMetadataName,
                Type = "string",
                DisplayInfo = new DisplayInfo
                {
                    Label = "Jira Service Management Connection",
                    Required = true,
                    Description = "Select the Jira Service Management instance where Change Requests for this project will live.",
                    PropertyApplicability = changeControlledPropertyApplicability,
                    Options = new OptionsMetadata
                    {
                        SelectMode = "single",
                        Values = connectionOptions
                    }
                }
            },
            new PropertyMetadata
            {
                Name = "ServiceDeskProjectName",
                Type = "string",
                DisplayInfo = new DisplayInfo
                {
                    Label = "Jira Service Management Service Desk Project",
                    Required = true,
                    Description = "Specify the Jira Service Management service desk project.",
                    PropertyApplicability = changeControlledPropertyApplicability,
                }
            }
        ];
    }
}
