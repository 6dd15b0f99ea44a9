/*
 * Exercises the Git layer end to end: a real repository built with LibGit2Sharp is read through
 * remote reference listing and commit readers, then cloned bare under a local GitHub API server
 * that a GitHubGitRepository drives for branches and commits. Other tests cover the credential
 * validation cache with a settable clock, and the ref, path, URL and error mapping helpers. The
 * server fixture supplies the validation cache and GitHub content cache from its service provider.
 * Each test gets a fresh temporary directory, which MakeRepository writes into and Dispose
 * removes.
 */
using LibGit2Sharp;
using LocalGitHubApi;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Internal;
using Octokit;
using Octopus.Diagnostics.ExceptionErrorMapping;
using Octopus.Git;
using Octopus.Git.Credentials;
using Octopus.Git.Repositories;
using Octopus.Git.Repositories.Cloned;
using Octopus.Git.Repositories.GitHub;
using Octopus.Git.Repositories.GitHub.Caching;
using Octopus.Git.Repositories.References;
using Octopus.Server.MessageContracts.Git;
using Serilog.Core;
using Repository = LibGit2Sharp.Repository;
using Signature = LibGit2Sharp.Signature;
using Commit = LibGit2Sharp.Commit;
using GitTag = Octopus.Server.MessageContracts.Git.GitTag;

namespace Octopus.Tests;

/// <summary>
/// Part 019 (Octopus.Git): refs and files of real local repositories, and the GitHub API repository
/// against the local replacement, with the caches the start registers.
/// </summary>
[Collection(ServerCollection.Name)]
public class Part019GitTests(ServerFactory server) : IDisposable
{
    /// <summary>
    /// xUnit creates one instance per test, so every test has its own directory; the fixed "work"
    /// path below means MakeRepository is meant to run once per test.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("part019-").FullName;
    /// <summary>
    /// Returns no read credential and a fixed write credential, so reads go out anonymously and
    /// only writes carry a username and token.
    /// </summary>
    readonly IRepositoryGitCredential credential = new TestCredential();
    readonly CancellationToken ct = CancellationToken.None;

    /// <summary>
    /// Deletes recursively, taking the work repository and any bare clone with it.
    /// </summary>
    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// main: a.txt "one" and config/x.json (first), then a.txt "two" (second). Branch feature and an
    /// annotated tag v1 at first; a lightweight tag light and a tag named "feature" at second.
    /// </summary>
    (string Path, Commit First, Commit Second) MakeRepository()
    {
        var path = Path.Combine(dir, "work");
        Repository.Init(path);
        using var repo = new Repository(path);
        var sig = new Signature("Tester", "tester@example.com", DateTimeOffset.UtcNow);
        Directory.CreateDirectory(Path.Combine(path, "config"));
        File.WriteAllText(Path.Combine(path, "a.txt"), "one");
        File.WriteAllText(Path.Combine(path, "config", "x.json"), "{}");
        Commands.Stage(repo, "*");
        var first = repo.Commit("first", sig, sig);
        File.WriteAllText(Path.Combine(path, "a.txt"), "two");
        Commands.Stage(repo, "*");
        var second = repo.Commit("second", sig, sig);
        // HEAD is repointed to main and main is force-created at the second commit, so the default
        // branch is main whatever name Init gave the first branch.
        repo.Refs.UpdateTarget("HEAD", "refs/heads/main");
        repo.Refs.Add("refs/heads/main", second.Id, true);
        repo.CreateBranch("feature", first);
        // An annotated tag ref points at a tag object rather than a commit; the references test
        // checks that it still resolves to the first commit.
        repo.ApplyTag("v1", first.Sha, sig, "release one");
        repo.ApplyTag("light", second.Sha);
        // This tag shares its name with the feature branch but points elsewhere, which lets a
        // lookup show which kind of ref wins.
        repo.ApplyTag("feature", second.Sha);
        return (path, first, second);
    }

    [Fact]
    public async Task RemoteReferencesAreListedAndAnnotatedTagsResolveToTheirCommits()
    {
        var (path, first, second) = MakeRepository();
        var uri = new Uri(path);
        var validation = server.Services.GetRequiredService<IGitCredentialValidationCache>();
        using var references = new GitRepositoryReferences(new GitReferenceRetriever(uri, Logger.None, validation));

        // Keys are canonical names, so short names like "main" would miss here.
        var branches = (await references.Branches(credential, ct)).ToDictionary(b => b.Reference.Value, b => b.Target.Value);
        Assert.Equal(second.Sha, branches["refs/heads/main"]);
        Assert.Equal(first.Sha, branches["refs/heads/feature"]);
        // Tag lookup accepts both the short name and the full refs/tags form.
        Assert.Equal(first.Sha, (await references.TagOrNull("v1", credential, ct))!.Target.Value);
        Assert.Equal(second.Sha, (await references.TagOrNull("refs/tags/light", credential, ct))!.Target.Value);
        Assert.Null(await references.BranchOrNull("missing", credential, ct));
        // A tag and a branch of one name: the tag wins.
        Assert.Equal(second.Sha, (await references.SearchNamedGitRefOrNull("feature", credential, ct))!.Target.Value);
        // After a successful listing with the read credential (null here), the cache records that
        // credential as valid for this uri.
        Assert.True(validation.IsStillValid(null!, uri));
    }

    [Fact]
    public async Task FilesAreReadFromACommit()
    {
        var (path, first, second) = MakeRepository();
        using var repo = new Repository(path);
        var atFirst = new GitCommitReader(repo, repo.Lookup<Commit>(first.Id));
        var atSecond = new GitCommitReader(repo, repo.Lookup<Commit>(second.Id));

        // A leading "./" is accepted and resolves to the same file as the bare path.
        Assert.Equal("one", await atFirst.GetFileText("./a.txt", ct));
        Assert.Equal("two", await atSecond.GetFileText("a.txt", ct));
        Assert.False(await atFirst.FileExists("missing.txt", ct));
        // Asking for a directory as a file throws FileNotFoundException rather than returning
        // text.
        await Assert.ThrowsAsync<FileNotFoundException>(() => atFirst.GetFileText("config", ct));
        // Only x.json sits under config, and a folder that does not exist yields an empty result
        // instead of an error.
        Assert.Equal("x.json", Assert.Single(await atFirst.GetFilesTextForPath("config", ct)).Name);
        Assert.Empty(await atFirst.GetFilesTextForPath("nowhere", ct));
        // Nested files come back with forward-slash paths; Order makes the comparison independent
        // of tree walk order.
        Assert.Equal(["a.txt", "config/x.json"], (await atFirst.ListAllFilePaths(ct)).Files.Order());
    }

    [Fact]
    public async Task GitHubRepositoryCreatesBranchesAndCommitsThroughTheApi()
    {
        var (work, first, second) = MakeRepository();
        // The bare clone sits under the server root at owner/repo.git, matching the lower-cased
        // identity parsed from the URL below.
        var bare = Path.Combine(dir, "github", "owner", "repo.git");
        Repository.Clone(work, bare, new CloneOptions { IsBare = true });
        await using var gitHub = await LocalGitHubApiServer.Start(Path.Combine(dir, "github"));
        Assert.True(GitHubRepositoryIdentity.TryFromGitHubUrl("https://github.com/Owner/Repo.git", out var identity));
        // Created without credentials, so its authentication type stays anonymous unless a call
        // changes it.
        var connection = new Connection(new ProductHeaderValue("Part019Tests"), gitHub.BaseAddress);
        using var repository = new GitHubGitRepository(connection, identity,
            new GitRepositoryReferences(new GitReferenceRetriever(new Uri(bare), Logger.None, server.Services.GetRequiredService<IGitCredentialValidationCache>())),
            server.Services.GetRequiredService<GitHubContentCache>());

        Assert.Equal("main", (await repository.GetDefaultBranch(credential, ct))!.Value);
        var branch = await repository.CreateBranch("work", "main".ToGitBranch(), credential, ct);
        // The write credential went with its own call only: the connection shared by all calls has none.
        Assert.Equal(AuthenticationType.Anonymous, connection.Credentials.AuthenticationType);
        Assert.Contains(branch, await repository.ListBranches(credential, ct));

        // Item1 is not needed here; the second item is the commit the branch points at and the
        // third a reader for its files.
        var (_, start, files) = await repository.GetCommitReader(branch, credential, ct);
        Assert.Equal(second.Sha, start.Value);
        Assert.Equal("two", await files.GetFileText("a.txt", ct));

        var author = new CommitAuthor("Tester", "");
        // One change goes through the contents API, several through trees and a reference update.
        var single = await repository.CommitChangeSets(start, branch,
            [new GitCommitDefinition([("a.txt", "three")], [], "change a", author, author)], credential, ct);
        // The commit from the single-file change is the parent here, so the branch tip moves from
        // start to single to several.
        var several = await repository.CommitChangeSets(single, branch,
            [new GitCommitDefinition([("b/c.txt", "new")], ["a.txt"], "add c, remove a", author, author)], credential, ct);

        var (_, tip, after) = await repository.GetCommitReader(branch, credential, ct);
        Assert.Equal(several, tip);
        Assert.False(await after.FileExists("a.txt", ct));
        Assert.Equal("new", await after.GetFileText("b/c.txt", ct));
        Assert.Equal("three", await (await repository.GetCommitReader(single, credential, ct)).Item3.GetFileText("a.txt", ct));
        // Between start and several, a.txt was changed and then removed and b/c.txt was added, so
        // both paths appear.
        Assert.Equal(["a.txt", "b/c.txt"], (await repository.GetFilePathsChangedBetween(
            new GitRepositoryReference<GitCommit>(start, start), new GitRepositoryReference<GitCommit>(several, several), credential, ct)).Order());
        Assert.True(await repository.IsCommitReachableFromReference(single, branch, credential, ct));
        // main still points at the second commit, so the new commit on work is not reachable from
        // it.
        Assert.False(await repository.IsCommitReachableFromReference(single, "main".ToGitBranch(), credential, ct));
        await Assert.ThrowsAsync<GitRefNotFoundException>(() => repository.GetCommitReader("missing".ToGitBranch(), credential, ct));
    }

    [Fact]
    public void CredentialValidationGoesStaleAfterTenMinutesUnused()
    {
        var clock = new TestClock();
        using var validation = new GitCredentialValidationCache(clock);
        var credentials = new RepositoryUsernameAndPassword("user", "token");
        var uri = new Uri("https://example.com/repo.git");
        validation.UpdateAsValid(credentials, uri);

        // Nine minutes is inside the ten-minute window; a record with a different password counts
        // as a different credential and is not valid.
        clock.UtcNow += TimeSpan.FromMinutes(9);
        Assert.True(validation.IsStillValid(credentials, uri));
        Assert.False(validation.IsStillValid(credentials with { Password = "other" }, uri));
        // Eleven more minutes passes ten even when measured from the check at nine minutes, so the
        // entry is stale either way.
        clock.UtcNow += TimeSpan.FromMinutes(11);
        Assert.False(validation.IsStillValid(credentials, uri));
    }

    [Fact]
    public void RefsPathsUrlsAndErrorsAreMapped()
    {
        // A 40-character string is a commit id, refs/tags paths become tags, and other refs become
        // named refs; a bare name like main is taken as a branch.
        Assert.IsType<GitCommit>(new string('a', 40).ToGitRef());
        Assert.IsType<GitTag>("refs/tags/1.2.3".ToGitRef());
        Assert.IsType<GitNamedRef>("refs/pull/1/head".ToGitRef());
        Assert.Equal("refs/heads/main", "main".ToGitRef().ToCanonicalName());
        Assert.Equal("1.2.3", "refs/tags/1.2.3".ToGitTag().ToShortName());
        // Splits at the last slash; a path without one gives an empty directory.
        Assert.Equal(("a/b", "c.json"), "a/b/c.json".SplitGitPath());
        Assert.Equal(("", "c.json"), "c.json".SplitGitPath());

        // The host, the .GIT suffix and the /tree/main tail are ignored; owner and repository are
        // lower-cased and the Uri is rebuilt on github.com.
        Assert.True(GitHubRepositoryIdentity.TryFromGitHubUrl("https://github.example/Org/Repo.GIT/tree/main", out var identity));
        Assert.Equal(("org", "repo", "https://github.com/org/repo"), (identity.OrganisationName, identity.RepositoryName, identity.Uri.AbsoluteUri));
        // A URL with an owner but no repository is rejected.
        Assert.False(GitHubRepositoryIdentity.TryFromGitHubUrl("https://github.com/org", out _));

        var mapper = GitExceptionErrorMapper.Instance;
        // The not-found message is replaced, an expired token maps to NeverSafe, other
        // LibGit2Sharp messages pass through, and non-Git exceptions map to null.
        Assert.Equal("Git Repository not found.", mapper.Map(new LibGit2SharpException("remote: Repository not found."))!.Message);
        Assert.Equal(ErrorSafety.NeverSafe, mapper.Map(new LibGit2SharpException("Access Denied: The Personal Access Token used has expired"))!.Safety);
        Assert.Equal("other", mapper.Map(new LibGit2SharpException("other"))!.Message);
        Assert.Null(mapper.Map(new InvalidOperationException("not git")));
    }

    class TestCredential : IRepositoryGitCredential
    {
        public GitRepositoryConnectionType ConnectionType => GitRepositoryConnectionType.GitHub;
        public Task<RepositoryUsernameAndPassword?> GetReadCredential(Uri uri, CancellationToken cancellationToken) => Task.FromResult<RepositoryUsernameAndPassword?>(null);
        public Task<RepositoryUsernameAndPassword?> GetWriteCredential(Uri uri, CancellationToken cancellationToken) => Task.FromResult<RepositoryUsernameAndPassword?>(new("user", "token"));
    }

    /// <summary>
    /// UtcNow is settable so tests can move time forward without waiting.
    /// </summary>
    class TestClock : ISystemClock
    {
        public DateTimeOffset UtcNow { get; set; } = DateTimeOffset.UtcNow;
    }
}
