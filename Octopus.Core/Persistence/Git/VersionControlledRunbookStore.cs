using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LibGit2Sharp;
using Newtonsoft.Json;
using Octopus.Core.Model.Projects;
using Octopus.Core.RelationalStorage;
using Octopus.Core.RelationalStorage.Converters;
using Octopus.Core.Security.MasterKey;
using Octopus.Git;
using Octopus.Git.Credentials;
using Octopus.Git.Repositories;
using Octopus.Git.Repositories.Cloned;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;
using Octopus.Server.MessageContracts.Git;
using Octopus.Shared.Configuration;
using Octopus.TinyTypes.Json;

namespace Octopus.Core.Persistence.Git;

/// <summary>
/// The runbooks (each with its process) that a version-controlled project's repository holds at a
/// ref: the repository named by the project's Git settings is cloned into the home folder on first
/// use and fetched before each read, and the ref's commit is read through a <see cref="GitCommitReader"/>.
/// Each file in "{base path}/runbooks/" is one runbook, named by the file: JSON holding the runbook's
/// Name and its process Steps, as the document serializer writes them (the program's own file format
/// for runbooks in Git is not in the parts). A ref is a branch, a tag, a full ref name or a commit;
/// refs are compared by their canonical names, so "main" and "refs/heads/main" are the same branch.
/// </summary>
public class VersionControlledRunbookStore(IReadOnlyDocumentStore<Project, string> projects, IHomeConfiguration home, IRelationalStorageSerializationConvertersRegistry converters, IMasterKeyEncryption encryption)
{
    record RunbookFile(string Name, List<DeploymentStep> Steps);

    /// <summary>The runbooks of the project at the ref, or null where the repository has no such ref.</summary>
    public async Task<IReadOnlyList<(Runbook Runbook, RunbookProcess Process)>?> RunbooksAt(ProjectId projectId, string gitRef, CancellationToken cancellationToken)
    {
        var project = await projects.GetAsync(projectId.Value, cancellationToken);
        var settings = (GitPersistenceSettings)project.PersistenceSettings!;
        using var repository = Fetch(project.Id, settings);
        var canonical = gitRef.ToGitRef().ToCanonicalName();
        var commit = GitCommit.LooksLikeACommit(canonical) ? repository.Lookup<Commit>(canonical) : repository.Refs[canonical]?.ResolveToDirectReference()?.Target.Peel<Commit>();
        if (commit == null)
            return null;

        var serializerSettings = new JsonSerializerSettings { Converters = { new TinyTypeJsonConverter(), new ReferenceCollectionJsonConverter() } };
        converters.AddRelationalStorageSerializerSettings(serializerSettings, encryption);
        var files = await new GitCommitReader(repository, commit).GetFilesTextForPath(settings.BasePath.CombineGitPath("runbooks"), cancellationToken);
        return files.Select(file =>
        {
            var id = Path.GetFileNameWithoutExtension(file.Name);
            var runbook = JsonConvert.DeserializeObject<RunbookFile>(file.Contents, serializerSettings)!;
            return (new Runbook(id, project.SpaceId, projectId, runbook.Name),
                new RunbookProcess(RunbookProcess.GetIdForOwner(new RunbookId(id)), project.SpaceId, projectId) { OwnerId = id, RunbookId = id, Steps = runbook.Steps });
        }).ToArray();
    }

    /// <summary>The project's clone (made on first use), with every ref of its repository fetched.</summary>
    Repository Fetch(string projectId, GitPersistenceSettings settings)
    {
        var path = Path.Combine(home.HomeDirectory, "Repositories", projectId);
        if (!Repository.IsValid(path))
        {
            Repository.Init(path, isBare: true);
            using var created = new Repository(path);
            created.Network.Remotes.Add("origin", settings.Url);
        }

        var repository = new Repository(path);
        var credentials = settings.Credentials is UsernamePasswordGitRepositoryAccessCredential c ? new RepositoryUsernameAndPassword(c.Username, c.Password.Value) : null;
        Commands.Fetch(repository, "origin", ["+refs/*:refs/*"], new FetchOptions { CredentialsProvider = credentials.ToLibGit2SharpCredentialHandler(), Prune = true }, null);
        return repository;
    }
}
