/*
 * Shared base for the approvals settings metadata. It holds the property name constants and the
 * approvals configuration store. Its Properties getter calls the subclass's GetPropertyMetadata
 * only while the store reports the feature enabled, and returns an empty list otherwise. The list
 * is built afresh on each read.
 */
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.Extensibility.Metadata;
using Octopus.Server.Extensibility.OctopusApprovals.Configuration;
using Octopus.Server.MessageContracts.Attributes;

namespace Octopus.Server.Extensibility.OctopusApprovals.Metadata;

public abstract class OctopusApprovalsMetadataBase
{
    public const string ChangeControlledPropertyMetadataName = "OctopusApprovalsChangeControlled";
    public const string ApprovalPolicyPropertyMetadataName = "OctopusApprovalsPolicyId";
    public const string RunbookIdsPropertyMetadataName = "OctopusApprovalsRunbookIds";

    readonly IOctopusApprovalsConfigurationStore store;

    public string ExtensionId => "octopus-approvals";
    public string ExtensionName => OctopusApprovalsConfigurationStore.ConfigurationSetName;

    public List<PropertyMetadata> Properties => IsOctopusApprovalsAvailable() ? GetPropertyMetadata() : [];

    protected OctopusApprovalsMetadataBase(IOctopusApprovalsConfigurationStore store)
    {
        this.store = store;
    }

    /// <summary>
    /// Virtual so a subclass can change what counts as available beyond the configuration flag.
    /// </summary>
    protected virtual bool IsOctopusApprovalsAvailable()
    {
        return store.IsEnabled();
    }

    protected abstract List<PropertyMetadata> GetPropertyMetadata();
}
