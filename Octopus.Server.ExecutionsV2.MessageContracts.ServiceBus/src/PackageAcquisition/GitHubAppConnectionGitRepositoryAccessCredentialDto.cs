/*
 * Refers to a GitHub App connection by id for repository access. Only that id string is carried in
 * this message.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class GitHubAppConnectionGitRepositoryAccessCredentialDto : GitRepositoryAccessCredentialDto
    {
        public GitHubAppConnectionGitRepositoryAccessCredentialDto(string gitHubAppConnectionId)
        {
            GitHubAppConnectionId = gitHubAppConnectionId;
        }
        
        public string GitHubAppConnectionId { get; }
    }
}
