/*
 * Tells whether a project's runbooks are stored in Git.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions;

public static class ProjectResourceExtensionMethods
{
    public static bool AreRunbooksStoredInGit(this ProjectResource project)
    {
        // Non-Git persistence settings, or a Git conversion state without RunbooksAreInGit set to
        // true, give false.
        return project.PersistenceSettings is GitPersistenceSettingsResource { ConversionState.RunbooksAreInGit: true };
    }
}
