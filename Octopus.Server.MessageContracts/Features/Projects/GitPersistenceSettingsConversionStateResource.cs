/*
 * Git conversion state of a project; RunbooksAreInGit is false unless set.
 */
namespace Octopus.Server.MessageContracts.Features.Projects;

public class GitPersistenceSettingsConversionStateResource
{
    public bool RunbooksAreInGit { get; init; }
}
