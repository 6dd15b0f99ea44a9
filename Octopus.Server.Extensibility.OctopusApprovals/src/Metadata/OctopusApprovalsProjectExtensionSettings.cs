/*
 * Describes the approvals settings a project carries: a change-controlled flag and a collection of
 * runbook ids, both bound through the shared JSON key constants. The metadata contributor is
 * available only while approvals are enabled. It offers the flag as a bool field and the runbook
 * ids as a string array field. The runbook field applies only when the flag is true, so the
 * runbook selection stays out of the way for projects that are not change controlled.
 */
using Newtonsoft.Json;
using Octopus.Server.Extensibility.Extensions.Model.Projects;
using Octopus.Server.Extensibility.Metadata;
using Octopus.Server.Extensibility.OctopusApprovals.Configuration;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;

namespace Octopus.Server.Extensibility.OctopusApprovals.Metadata;

public class OctopusApprovalsProjectExtensionSettings
{
    [JsonProperty(OctopusApprovalsMetadataBase.ChangeControlledPropertyMetadataName)]
    public bool ChangeControlled { get; set; }

    /// <summary>
    /// Initialised to an empty collection, so a freshly created settings object never has a null
    /// RunbookIds.
    /// </summary>
    [JsonProperty(OctopusApprovalsMetadataBase.RunbookIdsPropertyMetadataName)]
    public ReferenceCollection RunbookIds { get; set; } = new();
}

public class OctopusApprovalsProjectExtensionSettingsMetadata : OctopusApprovalsMetadataBase, IContributeProjectSettingsMetadata
{
    public OctopusApprovalsProjectExtensionSettingsMetadata(IOctopusApprovalsConfigurationStore store) : base(store)
    {
    }

    protected override List<PropertyMetadata> GetPropertyMetadata()
    {
        // Same rule as the environment's policy field: the runbook ids property applies only when
        // the ChangeControlled property has the value true.
        var runbookApplicable = new PropertyApplicability(
            PropertyApplicabilityMode.ApplicableIfSpecificValue,
            ChangeControlledPropertyMetadataName) { DependsOnPropertyValue = true };

        return new List<PropertyMetadata>
        {
            new()
            {
                Name = ChangeControlledPropertyMetadataName,
                Type = "bool",
                DisplayInfo = new DisplayInfo
                {
                    Label = "Change Controlled",
                    Description = "If enabled, deployments from this project to change controlled environments will create or require a change request and " +
                        "wait for approval before deployments can continue.",
                    ExtendedDescription = "Define which environments are change controlled in each environment's settings."
                }
            },
            new()
            {
                Name = RunbookIdsPropertyMetadataName,
                Type = "string[]",
                DisplayInfo = new DisplayInfo { Label = "Runbook IDs", Description = "Select any runbooks that should be change controlled", PropertyApplicability = runbookApplicable }
            }
        };
    }
}
