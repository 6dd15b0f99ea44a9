using System.Collections.Generic;

namespace Octopus.Server.MessageContracts.Features.Projects;

/// <summary>Changes a project; the extensions' validators check its extension settings.</summary>
public class ModifyProjectCommand
{
    public ModifyProjectCommand(ProjectId id, List<ExtensionSettingsValues> extensionSettings)
    {
        Id = id;
        ExtensionSettings = extensionSettings;
    }

    public ProjectId Id { get; }
    public List<ExtensionSettingsValues> ExtensionSettings { get; }
}
