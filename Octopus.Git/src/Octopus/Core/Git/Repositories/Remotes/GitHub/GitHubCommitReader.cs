/*
 * Reads files from one fixed commit of a GitHub repository, sending every lookup through a shared
 * content cache. A path is split into a folder and a file name, and the folder's cached listing is
 * fetched for this commit. The matching entry's blob SHA is then used to get the bytes through the
 * Git database client. Text is decoded as UTF-8, and streams wrap the raw bytes in memory. Each
 * public method opens a telemetry activity named after this type and method.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Octokit;
using Octopus.Git;
using Octopus.Git.Repositories;
using Octopus.Git.Repositories.GitHub.Caching;
using Octopus.Git.Telemetry;
using Octopus.Server.MessageContracts.Git;
using GitCommit = Octopus.Server.MessageContracts.Git.GitCommit;

namespace Octopus.Core.Git.Repositories.Remotes.GitHub
{
    /// <summary>
    /// Implements the read-only file system for a single commit; the commit SHA is set at
    /// construction and passed to every directory lookup.
    /// </summary>
    public class GitHubCommitReader : IReadOnlyFileSystem
    {
        readonly string organisationName;
        readonly string repositoryName;
        readonly GitCommit commit;
        /// <summary>
        /// Used only to fetch blobs by SHA; directory listings go through the contents client
        /// instead.
        /// </summary>
        readonly IGitDatabaseClient gitClient;
        readonly IRepositoryContentsClient contentClient;
        readonly GitHubContentCache cache;

        internal GitHubCommitReader(string organisationName, string repositoryName, GitCommit commit,
            IGitDatabaseClient gitClient, IRepositoryContentsClient contentClient, GitHubContentCache cache)
        {
            this.organisationName = organisationName;
            this.repositoryName = repositoryName;
            this.commit = commit;
            this.gitClient = gitClient;
            this.contentClient = contentClient;
            this.cache = cache;
        }

        /// <summary>
        /// True when the parent folder's listing holds an entry of that name; no blob is
        /// downloaded.
        /// </summary>
        public async Task<bool> FileExists(string name, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            var file = await GetFileAtPath(name, cancellationToken);
            return file != null;
        }

        public async Task<string> GetFileText(string name, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            var bytes = await GetBlobAtPath(name, cancellationToken);
            return Encoding.UTF8.GetString(bytes);
        }

        public async Task<Stream> GetFileStream(string name, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            var bytes = await GetBlobAtPath(name, cancellationToken);
            return new MemoryStream(bytes);
        }

        /// <summary>
        /// Turns each file in a folder's listing into text, downloading the blobs one after
        /// another. A missing folder gives an empty array, while a path that is not a folder
        /// throws.
        /// </summary>
        public async Task<TextFile[]> GetFilesTextForPath(string path, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            var result =
                await cache.GetDirectory(contentClient, organisationName, repositoryName, commit.Value, path,
                    cancellationToken);

            if (result.Type == CachedGitHubDirectoryType.NotFound)
            {
                return Array.Empty<TextFile>();
            }

            if (result.Type == CachedGitHubDirectoryType.Invalid)
            {
                throw new FileNotFoundException($"Path {path} is not a folder", path);
            }

            var textFiles = new System.Collections.Generic.List<TextFile>();
            foreach (var file in result.Files)
            {
                var bytes = await GetBlobBytes(file.BlobSha, cancellationToken);
                var contents = Encoding.UTF8.GetString(bytes);
                textFiles.Add(new(file.Name, contents));
            }

            return textFiles.ToArray();
        }

        /// <summary>
        /// Returns an empty listing with SkippedSubmodules false, and makes no call to GitHub.
        /// </summary>
        public async Task<ListFilePathsResult> ListAllFilePaths(CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            await Task.CompletedTask;
            return new(Array.Empty<string>(), false);
        }

        /// <summary>
        /// Looks up a path through its parent folder's listing; for example, "a/b/c.json" queries
        /// folder "a/b" for name "c.json", and a bare "c.json" queries folder "".
        /// </summary>
        async Task<CachedGitHubDirectoryFile?> GetFileAtPath(string path, CancellationToken cancellationToken)
        {
            var (folderName, fileName) = path.SplitGitPath();
            var result =
                await cache.GetDirectory(contentClient, organisationName, repositoryName, commit.Value, folderName,
                    cancellationToken);
            return result.TryGetFile(fileName, out var file) ? file : null;
        }

        /// <summary>
        /// Shared by GetFileText and GetFileStream; it turns a missing entry into
        /// FileNotFoundException before any blob request is made.
        /// </summary>
        async Task<byte[]> GetBlobAtPath(string path, CancellationToken cancellationToken)
        {
            var file = await GetFileAtPath(path, cancellationToken);
            if (file == null)
            {
                throw new FileNotFoundException($"File {path} could not be found in the Git index", path);
            }

            return await GetBlobBytes(file.BlobSha, cancellationToken);
        }

        async Task<byte[]> GetBlobBytes(string blobSha, CancellationToken cancellationToken)
        {
            // This is required to enable caching as the paths are perfect matches, and git sha1 hashes are always lower-case.
            blobSha = blobSha.ToLowerInvariant();

            var blob = await cache.GetBlob(gitClient, organisationName, repositoryName, blobSha, cancellationToken);
            return blob.Content;
        }
    }
}
