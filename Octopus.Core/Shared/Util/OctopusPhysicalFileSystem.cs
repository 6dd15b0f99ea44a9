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
        var path = Path.Combine(Path.GetTempPath(), "Octopus", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    public void EnsureDirectoryExists(string directoryPath) => Directory.CreateDirectory(directoryPath);

    public void DeleteDirectory(string path, DeletionOptions options)
        => Retry(options, () => { if (Directory.Exists(path)) Directory.Delete(path, true); });

    public Task DeleteDirectoryAsync(string path, CancellationToken cancellationToken, DeletionOptions options)
    {
        DeleteDirectory(path, options);
        return Task.CompletedTask;
    }

    public void DeleteFile(string path, DeletionOptions options) => Retry(options, () => File.Delete(path));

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

    public IEnumerable<string> EnumerateFiles(string parentDirectoryPath, params string[] searchPatterns)
        => (searchPatterns.Length == 0 ? ["*"] : searchPatterns).SelectMany(p => Directory.EnumerateFiles(parentDirectoryPath, p)).Distinct();

    public Stream OpenFile(string path, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.Read)
        => OpenFile(path, FileMode.OpenOrCreate, access, share);

    public Stream OpenFile(string path, FileMode mode, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.Read)
        => new FileStream(path, mode, access, share);

    public string ReadFile(string path) => File.ReadAllText(path, Encoding.UTF8);

    public string ReadAllText(string path) => File.ReadAllText(path, Encoding.UTF8);

    public void OverwriteFile(string path, string contents) => File.WriteAllText(path, contents, new UTF8Encoding(false));
}
