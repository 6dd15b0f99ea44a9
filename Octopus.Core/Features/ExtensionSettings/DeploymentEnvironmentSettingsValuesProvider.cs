/*
 * Supplies one extension's settings for an environment by finding the environment by id and
 * passing its extension settings to ExtensionSettingsReader.
 */
using System.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.HostServices.Model.Environments;

namespace Octopus.Core.Features.ExtensionSettings;

public class DeploymentEnvironmentSettingsValuesProvider : IProvideDeploymentEnvironmentSettingsValues
{
    readonly IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environments;

    public DeploymentEnvironmentSettingsValuesProvider(IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environments)
    {
        this.environments = environments;
    }

    /// <summary>
    /// Returns null when no environment has the id. Otherwise it returns the reader's result, which
    /// is null when the environment has no entry for extensionId.
    /// </summary>
    public TSettings? GetSettings<TSettings>(string extensionId, string environmentId) where TSettings : class
    {
        // The query matches on id alone and is not limited to one space.
        var environment = environments.Query().FirstOrDefault(e => e.Id == environmentId);
        return environment is null ? null : ExtensionSettingsReader.Read<TSettings>(environment.ExtensionSettings, extensionId);
    }
}
