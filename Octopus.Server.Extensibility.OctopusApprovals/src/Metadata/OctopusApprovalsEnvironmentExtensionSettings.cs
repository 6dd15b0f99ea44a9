/*
 * Describes the approvals settings an environment carries and the metadata that drives their
 * editing form. The settings class maps two JSON keys onto a change-controlled flag and an
 * optional policy id. The metadata contributor, through its base class, reports nothing unless the
 * approvals configuration is enabled. Otherwise it lists the flag plus a required single-select
 * policy field. That field's choices are loaded from the approval policy store on every build, and
 * it applies only while the flag is true.
 */
using Newtonsoft.Json;
using Octopus.Core.Persistence;
using Octopus.Core.Model.ApprovalPolicy;
using Octopus.Server.Extensibility.Extensions.Model.Environments;
using Octopus.Server.Extensibility.Metadata;
using Octopus.Server.Extensibility.OctopusApprovals.Configuration;
using Octopus.Server.MessageContracts.Attributes;

namespace Octopus.Server.Extensibility.OctopusApprovals.Metadata;

public class OctopusApprovalsEnvironmentExtensionSettings
{
    /// <summary>
    /// The JSON keys are the same constants used as metadata property names, so the setting value
    /// and the form field stay matched; renaming one side alone would stop values binding to the
    /// field.
    /// </summary>
    [JsonProperty(OctopusApprovalsMetadataBase.ChangeControlledPropertyMetadataName)]
    public bool ChangeControlled { get; set; }
        
    /// <summary>
    /// Null until a policy is chosen; otherwise it holds a policy id, the same value the metadata
    /// options use as keys.
    /// </summary>
    [JsonProperty(OctopusApprovalsMetadataBase.ApprovalPolicyPropertyMetadataName)]
    public string? ApprovalPolicyId { get; set; }
}

public class OctopusApprovalsEnvironmentExtensionSettingsMetadata : OctopusApprovalsMetadataBase, IContributeDeploymentEnvironmentSettingsMetadata
{
    readonly IDocumentStore<ApprovalPolicy, ApprovalPolicyId> approvalPolicyDocumentStore;

    public OctopusApprovalsEnvironmentExtensionSettingsMetadata(
        IOctopusApprovalsConfigurationStore store,
        IDocumentStore<ApprovalPolicy, ApprovalPolicyId> approvalPolicyDocumentStore) : base(store)
    {
        this.approvalPolicyDocumentStore = approvalPolicyDocumentStore;
    }

    protected override List<PropertyMetadata> GetPropertyMetadata()
    {
        // Reads all approval policies on every call, so the options reflect the store at the
        // moment Properties is read.
        var approvalPolicies = approvalPolicyDocumentStore.Query().Select(a => new { a.Name, a.Id }).ToList();
        var changeControlledDependency = new PropertyApplicability(
            PropertyApplicabilityMode.ApplicableIfSpecificValue,
            ChangeControlledPropertyMetadataName) { DependsOnPropertyValue = true };

        // The policy options map each policy id value to its name for display; ToDictionary throws
        // if two policies share an id value.
        return new List<PropertyMetadata>
        {
            new()
            {
                Name = ChangeControlledPropertyMetadataName,
                Type = "bool",
                DisplayInfo = new DisplayInfo
                {
                    Label = "Change Controlled",
                    Description = "If enabled, deployments from change controlled projects to this environment will require an approved change request.",
                    ExtendedDescription = "Define which projects are change controlled in each project's settings.",
                }
            },
            new()
            {
                Name = ApprovalPolicyPropertyMetadataName,
                Type = "string",
                DisplayInfo = new DisplayInfo
                {
                    Label = "Approval Policy",
                    Description = "Select the approval policy to use for this environment.",
                    ExtendedDescription = "Approval policies are defined in the Octopus Administration area.",
                    PropertyApplicability = changeControlledDependency,
                    Required = true,
                    Options = new OptionsMetadata
                    {
                        SelectMode = "single",
                        Values = approvalPolicies.ToDictionary(p => p.Id.Value, p => p.Name)
                    }
                }
            }
        };
    }
}
