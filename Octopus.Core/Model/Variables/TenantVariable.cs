using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Variables;
using System.Linq;
using System.Collections.Generic;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Model.Variables;

/// <summary>The value a tenant gives a template of a project or library variable set (its owner).</summary>
public class TenantVariable(string id, SpaceId spaceId, TenantId tenantId, string ownerId, string templateId, string? value) : IId, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public TenantId TenantId { get; private set; } = tenantId;
    public string OwnerId { get; private set; } = ownerId;
    public string TemplateId { get; private set; } = templateId;
    public string? Value { get; private set; } = value;
    /// <summary>The template the value is for (the same as TemplateId).</summary>
    public string VariableTemplateId => TemplateId;
    public List<TenantVariableScope> VariableScopes { get; private set; } = [];

    public void ChangeVariableScopes(IEnumerable<DeploymentEnvironmentId> environmentIds)
        => VariableScopes = environmentIds.Select(e => new TenantVariableScope(Id, TenantId, OwnerId, TemplateId, e)).ToList();
    public TenantVariableSetOwnerType OwnerType { get; init; }
    /// <summary>The document a reference-typed value (e.g. a certificate) names.</summary>
    public string? RelatedDocumentId { get; set; }
    public void ChangeValue(PropertyValue value) => Value = value.Value;
    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;

    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
}
