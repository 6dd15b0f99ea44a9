using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Itsm;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Core.Model.Projects
{
    /// <summary>
    /// A deployment or a runbook run: something executed by a server task into an environment.
    /// </summary>
    public interface IExecution
    {
        string Name { get; }
        ProjectId ProjectId { get; }
        DeploymentEnvironmentId EnvironmentId { get; }
        string TaskId { get; }
        string? ManifestVariableSetId { get; }
        string? DeployedBy { get; }
        string? DeployedById { get; }
        IReadOnlyList<ChangeRequestSettings>? ChangeRequestSettings { get; }
    }
}
