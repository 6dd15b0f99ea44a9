/*
 * Implements the file system interface with System.IO on the local disk. Deletions go through one
 * retry helper that waits longer after each IOException and then rethrows or swallows the last
 * failure, as DeletionOptions say. Writes of copied files go through Replace, which compares bytes
 * first, so an identical file is left alone; CopyDirectory uses it for each file and recurses into
 * sub-folders. Purging deletes a folder's files and sub-folders with the same options. The
 * Task-returning methods do their work on the calling thread and return completed tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Shared.Util;

/// <summary>
/// The file system of this machine.
/// </summary>
public class OctopusPhysicalFileSystem : IOctopusFileSystem
{
    public string CreateTemporaryDirectory()
    {
        // Each call gets a fresh GUID-named folder; CreateDirectory also creates the Octopus
        // parent when it is missing.
        var path = Path.Combine(Path.GetTempPath(), "Octopus", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    public void EnsureDirectoryExists(string directoryPath) => Directory.CreateDirectory(directoryPath);

    /// <summary>
    /// The existence check makes a missing folder a success rather than an error, and the delete is
    /// recursive.
    /// </summary>
    public void DeleteDirectory(string path, DeletionOptions options)
        => Retry(options, () => { if (Directory.Exists(path)) Directory.Delete(path, true); });

    public Task DeleteDirectoryAsync(string path, CancellationToken cancellationToken, DeletionOptions options)
    {
        // Deletes before returning an already completed task.
        DeleteDirectory(path, options);
        return Task.CompletedTask;
    }

    public void DeleteFile(string path, DeletionOptions options) => Retry(options, () => File.Delete(path));

    /// <summary>
    /// With three attempts: an IOException on attempt 1 sleeps 100 ms and on attempt 2 sleeps 200
    /// ms. On attempt 3 the first filter fails, so the exception is swallowed when ThrowOnFailure
    /// is false and rethrown otherwise. Other exception types are never retried.
    /// </summary>
    static void Retry(DeletionOptions options, Action delete)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                delete();
                return;
            }
            catch (IOException) when (attempt < options.RetryAttempts)
            {
                Thread.Sleep(100 * attempt);
            }
            catch (Exception) when (!options.ThrowOnFailure)
            {
                return;
            }
        }
    }

    public bool FileExists(string path) => File.Exists(path);

    /// <summary>
    /// No pattern means every file; Distinct drops a file matched by more than one pattern, such as
    /// a.json under "*.json" and "a*".
    /// </summary>
    public IEnumerable<string> EnumerateFiles(string parentDirectoryPath, params string[] searchPatterns)
        => (searchPatterns.Length == 0 ? ["*"] : searchPatterns).SelectMany(p => Directory.EnumerateFiles(parentDirectoryPath, p)).Distinct();

    public Stream OpenFile(string path, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.Read)
        => OpenFile(path, FileMode.OpenOrCreate, access, share);

    public Stream OpenFile(string path, FileMode mode, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.Read)
        => new FileStream(path, mode, access, share);

    public string ReadFile(string path) => File.ReadAllText(path, Encoding.UTF8);

    public string ReadAllText(string path) => File.ReadAllText(path, Encoding.UTF8);

    /// <summary>
    /// Writes UTF-8 without a byte order mark, replacing any existing content.
    /// </summary>
    public void OverwriteFile(string path, string contents) => File.WriteAllText(path, contents, new UTF8Encoding(false));

    public bool DirectoryExists(string path) => Directory.Exists(path);

    /// <summary>
    /// A missing folder counts as empty.
    /// </summary>
    public bool DirectoryIsEmpty(string path) => !Directory.Exists(path) || !Directory.EnumerateFileSystemEntries(path).Any();

    public IEnumerable<string> EnumerateFilesRecursively(string parentDirectoryPath, params string[] searchPatterns)
        => (searchPatterns.Length == 0 ? ["*"] : searchPatterns).SelectMany(p => Directory.EnumerateFiles(parentDirectoryPath, p, SearchOption.AllDirectories)).Distinct();

    /// <summary>Deletes what the folder holds, keeping the folder itself.</summary>
    public Task PurgeDirectory(string path, CancellationToken cancellationToken, DeletionOptions options)
    {
        // A missing folder has nothing to purge.
        if (!Directory.Exists(path))
            return Task.CompletedTask;
        foreach (var file in Directory.EnumerateFiles(path))
            DeleteFile(file, options);
        foreach (var directory in Directory.EnumerateDirectories(path))
        {
            // Cancellation is checked only before each sub-folder, after all top-level files are
            // deleted.
            cancellationToken.ThrowIfCancellationRequested();
            DeleteDirectory(directory, options);
        }

        return Task.CompletedTask;
    }

    /// <summary>Copies the folder's files and sub-folders, each file written as Replace writes it.</summary>
    public void CopyDirectory(string sourcePath, string targetPath, int overwriteFileRetryAttempts)
    {
        // A missing source copies nothing and creates no target folder.
        if (!Directory.Exists(sourcePath))
            return;
        EnsureDirectoryExists(targetPath);
        foreach (var file in Directory.EnumerateFiles(sourcePath))
        {
            using var source = File.OpenRead(file);
            // A target file that already holds identical bytes is left untouched.
            Replace(Path.Combine(targetPath, Path.GetFileName(file)), source, overwriteFileRetryAttempts);
        }

        foreach (var directory in Directory.EnumerateDirectories(sourcePath))
            CopyDirectory(directory, Path.Combine(targetPath, Path.GetFileName(directory)), overwriteFileRetryAttempts);
    }

    /// <summary>Writes the file unless it already holds the same bytes, retrying a locked file.</summary>
    public ReplaceStatus Replace(string path, Stream stream, int overwriteFileRetryAttempts)
    {
        // The whole stream is buffered so it can be compared with the existing file and written
        // again on each retry.
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        var content = buffer.ToArray();
        var existed = File.Exists(path);
        // Identical content returns early without writing.
        if (existed && File.ReadAllBytes(path).AsSpan().SequenceEqual(content))
            return ReplaceStatus.Unchanged;

        // Only IOException is retried, waiting 100 ms times the attempt number; with
        // overwriteFileRetryAttempts of 1 or less, the first failure is thrown.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                File.WriteAllBytes(path, content);
                // existed was read before any write, so the result reflects the file as it was
                // found.
                return existed ? ReplaceStatus.Updated : ReplaceStatus.Created;
            }
            catch (IOException) when (attempt < overwriteFileRetryAttempts)
            {
                Thread.Sleep(100 * attempt);
            }
        }
    }
}
