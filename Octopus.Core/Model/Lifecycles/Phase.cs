/*
 * A named lifecycle phase that holds two sets of environment ids and its own optional retention
 * policy.
 */
using Octopus.Core.Model.Lifecycles.Retention;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

namespace Octopus.Core.Model.Lifecycles;

/// <summary>A phase of a lifecycle: the environments deployed to automatically and those that may be.</summary>
public class Phase(string name)
{
    public string Name { get; private set; } = name;
    public ReferenceCollection<DeploymentEnvironmentId> AutomaticDeploymentTargets { get; private set; } = new();
    public ReferenceCollection<DeploymentEnvironmentId> OptionalDeploymentTargets { get; private set; } = new();
    public ReleaseRetentionPolicy? ReleaseRetentionPolicy { get; set; }
    /// <summary>
    /// Computed from the automatic targets followed by the optional ones, and kept out of JSON so
    /// it is not stored beside the two lists it derives from. An environment in both lists appears
    /// twice, because Concat keeps duplicates.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<DeploymentEnvironmentId> AllDeploymentTargets => AutomaticDeploymentTargets.Concat(OptionalDeploymentTargets);
}
