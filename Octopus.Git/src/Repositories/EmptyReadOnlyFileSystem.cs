/*
 * Acts as a file system that holds no files: existence checks return false, folder and path
 * listings return empty arrays, and reading any single file throws FileNotFoundException with the
 * requested name. Each method awaits a completed task only so that it can be async.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Git.Repositories;

public class EmptyReadOnlyFileSystem : IReadOnlyFileSystem
{
    public async Task<bool> FileExists(string name, CancellationToken cancellationToken)
    {
        await Task.CompletedTask;
        return false;
    }

    public async Task<string> GetFileText(string name, CancellationToken cancellationToken)
    {
        await Task.CompletedTask;
        // The throw happens inside the async method, so callers see the exception when they await
        // the returned task, not at the call itself.
        throw new FileNotFoundException($"Could not find file '{name}'", name);
    }

    public async Task<Stream> GetFileStream(string name, CancellationToken cancellationToken)
    {
        await Task.CompletedTask;
        throw new FileNotFoundException($"Could not find file '{name}'", name);
    }

    public async Task<TextFile[]> GetFilesTextForPath(string path, CancellationToken cancellationToken)
    {
        await Task.CompletedTask;
        return Array.Empty<TextFile>();
    }

    public async Task<ListFilePathsResult> ListAllFilePaths(CancellationToken cancellationToken)
    {
        await Task.CompletedTask;
        return new(Array.Empty<string>(), false);
    }
}
