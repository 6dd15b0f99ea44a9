/*
 * Supplies one extension's settings for a project by finding the project by its id value and
 * passing its extension settings to ExtensionSettingsReader.
 */
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.HostServices.Model.Projects;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Core.Features.ExtensionSettings;

public class ProjectSettingsValuesProvider : IProvideProjectSettingsValues
{
    readonly IReadOnlyDocumentStore<Project, string> projects;

    public ProjectSettingsValuesProvider(IReadOnlyDocumentStore<Project, string> projects)
    {
        this.projects = projects;
    }

    /// <summary>
    /// Returns null when no project matches. Otherwise it returns whatever the reader gives for
    /// extensionId, which may also be null.
    /// </summary>
    public TSettings? GetSettings<TSettings>(string extensionId, ProjectId projectId) where TSettings : class
    {
        // The typed ProjectId is unwrapped to its string value to compare with the stored id.
        var project = projects.Query().FirstOrDefault(p => p.Id == projectId.Value);
        return project is null ? null : ExtensionSettingsReader.Read<TSettings>(project.ExtensionSettings, extensionId);
    }
}
