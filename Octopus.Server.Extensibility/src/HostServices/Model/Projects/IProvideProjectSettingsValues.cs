using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Server.Extensibility.HostServices.Model.Projects
{
    /// <summary>
    /// Reads the settings an extension keeps on a project; null when it keeps none there.
    /// </summary>
    public interface IProvideProjectSettingsValues
    {
        TSettings? GetSettings<TSettings>(string extensionId, ProjectId projectId) where TSettings : class;
    }
}
