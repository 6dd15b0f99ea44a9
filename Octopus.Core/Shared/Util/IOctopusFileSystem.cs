/*
 * Declares the disk operations the server uses: creating, checking, reading, writing, enumerating,
 * copying and deleting files and folders. Deletions take DeletionOptions, which decide how often a
 * failure is retried and whether the last one is thrown.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Shared.Util;

/// <summary>
/// The server's access to the disk.
/// </summary>
public interface IOctopusFileSystem
{
    string CreateTemporaryDirectory();
    void EnsureDirectoryExists(string directoryPath);
    /// <summary>
    /// The options set the attempt count and whether a final failure reaches the caller.
    /// </summary>
    void DeleteDirectory(string path, DeletionOptions options);
    Task DeleteDirectoryAsync(string path, CancellationToken cancellationToken, DeletionOptions options);
    void DeleteFile(string path, DeletionOptions options);
    bool FileExists(string path);
    IEnumerable<string> EnumerateFiles(string parentDirectoryPath, params string[] searchPatterns);
    /// <summary>
    /// With no mode given, the physical file system opens with OpenOrCreate, so a missing file is
    /// created rather than reported.
    /// </summary>
    Stream OpenFile(string path, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.Read);
    Stream OpenFile(string path, FileMode mode, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.Read);
    string ReadFile(string path);
    string ReadAllText(string path);
    void OverwriteFile(string path, string contents);
    bool DirectoryExists(string path);
    bool DirectoryIsEmpty(string path);
    IEnumerable<string> EnumerateFilesRecursively(string parentDirectoryPath, params string[] searchPatterns);
    Task PurgeDirectory(string path, CancellationToken cancellationToken, DeletionOptions options);
    void CopyDirectory(string sourcePath, string targetPath, int overwriteFileRetryAttempts);
    /// <summary>
    /// The physical file system returns Created, Updated or Unchanged, and reads the stream to its
    /// end.
    /// </summary>
    ReplaceStatus Replace(string path, Stream stream, int overwriteFileRetryAttempts);
}
