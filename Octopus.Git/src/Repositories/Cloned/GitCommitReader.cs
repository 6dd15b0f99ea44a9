/*
 * Serves the files of a single LibGit2Sharp commit through the read-only file system interface.
 * Each method opens a telemetry activity that closes when the method returns, strips a leading
 * "./" from the requested path, and looks the path up in the commit's tree. The methods are async
 * in signature only: the awaited task is already complete, so all work runs synchronously on the
 * caller's thread. The repository is used only to diff the commit's tree when listing every file
 * path.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LibGit2Sharp;
using Octopus.Diagnostics;
using Octopus.Git.Telemetry;

namespace Octopus.Git.Repositories.Cloned
{
    public class GitCommitReader : IReadOnlyFileSystem
    {
        readonly Repository repository;
        readonly Commit commit;

        public GitCommitReader(Repository repository, Commit commit)
        {
            this.repository = repository;
            this.commit = commit;
        }

        public async Task<bool> FileExists(string name, CancellationToken cancellationToken)
        {
            using var _ = this.StartGitActivity(nameof(FileExists));
            await Task.CompletedTask;
            var sanitizedName = SanitizePath(name);

            // The indexer returns null for a missing path, but a folder path also has an entry, so
            // this returns true for folders too.
            return commit[sanitizedName] != null;
        }

        public async Task<string> GetFileText(string name, CancellationToken cancellationToken)
        {
            using var _ = this.StartGitActivity(nameof(GetFileText));
            await Task.CompletedTask;
            var sanitizedName = SanitizePath(name);
            var file = commit[sanitizedName];
            if (file != null)
            {
                // A path naming a folder or submodule falls through to the exception, the same as
                // a missing path.
                if (file.Target is Blob b)
                {
                    return b.GetContentText();
                }
            }

            throw new FileNotFoundException($"File {name} could not be found in the git index", name);
        }

        public async Task<TextFile[]> GetFilesTextForPath(string path, CancellationToken cancellationToken)
        {
            using var _ = this.StartGitActivity(nameof(GetFilesTextForPath));
            await Task.CompletedTask;
            var sanitizedPath = SanitizePath(path);
            var file = commit[sanitizedPath];
            // A missing folder gives an empty array, while a path that names a file throws below.
            if (file == null)
            {
                return Array.Empty<TextFile>();
            }

            if (file.Target is Tree directory)
            {
                // Only blobs directly inside the folder are read; subfolders are skipped, not
                // searched.
                return directory
                    .Where(t => t.TargetType == TreeEntryTargetType.Blob)
                    .Select(t => new TextFile(t.Name, ((Blob)t.Target).GetContentText()))
                    .ToArray();
            }

            throw new FileNotFoundException($"Path {path} is not a folder", path);
        }

        public async Task<ListFilePathsResult> ListAllFilePaths(CancellationToken cancellationToken)
        {
            using var _ = this.StartGitActivity(nameof(ListAllFilePaths));
            await Task.CompletedTask;
            var skippedSubmodules = false;
            // Diffing the commit's tree against a null tree reports every file as added, with its
            // full path from the root, recursively.
            var allPaths = repository.Diff.Compare<TreeChanges>(null, commit.Tree)
                .Where(t =>
                {
                    // Skip submodules, as we don't recurse into them anyway and can't read them. 
                    if (t.Mode == Mode.GitLink)
                    {
                        // This flag is set while ToArray enumerates, so it is only correct after
                        // the array has been built.
                        skippedSubmodules = true;
                        return false;
                    }

                    return true;
                })
                .Select(t => t.Path)
                .ToArray();

            return new ListFilePathsResult(allPaths, skippedSubmodules);
        }

        public async Task<Stream> GetFileStream(string name, CancellationToken cancellationToken)
        {
            using var _ = this.StartGitActivity(nameof(GetFileStream));
            await Task.CompletedTask;
            var sanitizedName = SanitizePath(name);
            var file = commit[sanitizedName];
            if (file != null)
            {
                if (file.Target is Blob b)
                {
                    return b.GetContentStream();
                }
            }

            throw new FileNotFoundException($"File {name} could not be found in the git index", name);
        }

        static string SanitizePath(string name)
        {
            // We should NEVER be starting file paths with ./ - remove the ./ if it has been provided
            var sanitizedName = name;
            // "./a/b.txt" becomes "a/b.txt"; only one prefix is removed, so "././x" becomes "./x".
            if (name.StartsWith("./"))
            {
                sanitizedName = name.Substring(2);
            }

            return sanitizedName;
        }
    }
}
