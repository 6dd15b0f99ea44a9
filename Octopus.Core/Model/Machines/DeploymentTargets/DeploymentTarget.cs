/*
 * A space-scoped deployment target: its id, name, endpoint, machine policy and the environment,
 * role, tenant and tenant-tag references that decide where it applies. The target type is not
 * stored but derived from the endpoint. The environment and tenant collections are replaced
 * wholesale through the Change methods, not edited in place.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Model.Machines.DeploymentTargets;

/// <summary>A machine deployed to: its environments, roles, tenants and machine policy.</summary>
public class DeploymentTarget(string id, SpaceId spaceId, string name) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public string? MachinePolicyId { get; private set; }
    public Endpoint? Endpoint { get; private set; }
    /// <summary>
    /// Null while no endpoint is set; otherwise the endpoint's type, e.g. a
    /// KubernetesTentacleEndpoint gives its shared Kubernetes Tentacle type, not the one named
    /// after its communication style.
    /// </summary>
    public DeploymentTargetType? DeploymentTargetType => Endpoint?.DeploymentTargetType;
    public bool IsDisabled { get; set; }
    public ReferenceCollection<DeploymentEnvironmentId> EnvironmentIds { get; private set; } = new();
    public ReferenceCollection Roles { get; private set; } = new();
    public ReferenceCollection<TenantId> TenantIds { get; private set; } = new();
    public ReferenceCollection TenantTags { get; private set; } = new();

    /// <summary>
    /// Exposes the non-null SpaceId as nullable for IMayHaveSpace.
    /// </summary>
    SpaceId? IMayHaveSpace.SpaceId => SpaceId;

    /// <summary>A target with no roles applies to none; otherwise to the steps naming one of its roles.</summary>
    public bool AppliesToRoles(ReferenceCollection roles) => Roles.Any(roles.Contains);

    /// <summary>
    /// Takes a non-nullable id, so a target's policy can be changed but not cleared through this
    /// method.
    /// </summary>
    public void ChangeMachinePolicy(string machinePolicyId) => MachinePolicyId = machinePolicyId;
    public void ChangeEndpoint(Endpoint endpoint) => Endpoint = endpoint;

    /// <summary>
    /// Replaces the whole collection with a new one built from the sequence given, not merging into
    /// it; an empty sequence leaves the target in no environment.
    /// </summary>
    public void ChangeEnvironmentIds(IEnumerable<DeploymentEnvironmentId> environmentIds) => EnvironmentIds = new ReferenceCollection<DeploymentEnvironmentId>(environmentIds);

    public void ChangeTenantIds(IEnumerable<TenantId> tenantIds) => TenantIds = new ReferenceCollection<TenantId>(tenantIds);
}
