/*
 * Describes a Git repository an execution depends on. It holds the dependency's name, the
 * repository URI, file path filters and a step package inputs reference id, plus the credential
 * details: a Git credential id, a GitHub App connection id and an enum giving the credential type.
 * All values are set once in the constructor and are read-only outside the class.
 */
using Octopus.Server.MessageContracts.Features.GitCredentials;
using Octopus.Server.MessageContracts.Features.GitHubAppConnections;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public class GitDependencyDto
{
    public GitDependencyDto(
        string name,
        string repositoryUri,
        string?[] filePathFilters,
        string stepPackageInputsReferenceId,
        GitCredentialId gitCredentialId,
        GitHubAppConnectionId gitHubConnectionId,
        ExecutionGitCredentialType gitCredentialType)
    {
        Name = name;
        RepositoryUri = repositoryUri;
        FilePathFilters = filePathFilters;
        StepPackageInputsReferenceId = stepPackageInputsReferenceId;
        GitCredentialId = gitCredentialId;
        GitHubConnectionId = gitHubConnectionId;
        GitCredentialType = gitCredentialType;
    }

    public string Name { get; private set; }
    public string RepositoryUri { get; private set; }
    /// <summary>
    /// The element type is nullable, so the array may contain null entries as well as path filters.
    /// </summary>
    public string?[] FilePathFilters { get; private set; }
    public string StepPackageInputsReferenceId { get; private set; }
    public GitCredentialId GitCredentialId { get; private set; }

    public GitHubAppConnectionId GitHubConnectionId { get; private set; }

    public ExecutionGitCredentialType GitCredentialType { get; private set; }
}
