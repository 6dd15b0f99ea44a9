/*
 * Identifies a git resource to acquire by repository, commit, glob paths and credentials, on top
 * of the id and version it inherits from DependencyIdentityDto.
 */
using Octopus.Versioning;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class GitResourceIdentityDto : DependencyIdentityDto
    {
        public GitResourceIdentityDto(string id,
            IVersion version,
            string repositoryUri,
            GitCommitDto commit,
            string[] globPaths,
            GitRepositoryAccessCredentialDto credentials) : base(id,
            version)
        {
            RepositoryUri = repositoryUri;
            Commit = commit;
            GlobPaths = globPaths;
            Credentials = credentials;
        }
        
        public string RepositoryUri { get; }
        public GitCommitDto Commit { get; }
        /// <summary>
        /// These patterns select files within the commit. The array is stored as given, so later
        /// changes made by the caller show through.
        /// </summary>
        public string[] GlobPaths { get; }
        public GitRepositoryAccessCredentialDto Credentials { get; }
    }
}
