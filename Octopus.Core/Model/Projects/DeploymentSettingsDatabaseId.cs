using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Core.Model.Projects;

public class DeploymentSettingsDatabaseId(string value) : DeploymentSettingsIdentifier(value)
{
    /// <summary>A project's deployment settings are named after the project.</summary>
    public static DeploymentSettingsDatabaseId DeriveFromProjectId(ProjectId projectId) => new("deploymentsettings-" + projectId.Value);
}
