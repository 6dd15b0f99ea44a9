using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Core.Model.Projects;

public class DeploymentProcessDatabaseId(string value) : DeploymentProcessIdentifier(value), Octopus.Core.Persistence.IDatabaseId
{
    /// <summary>A project's own deployment process is named after the project.</summary>
    public static DeploymentProcessDatabaseId DeriveFromProjectId(ProjectId projectId) => new("deploymentprocess-" + projectId.Value);
}
