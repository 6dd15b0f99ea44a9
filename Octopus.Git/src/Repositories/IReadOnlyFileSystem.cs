using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Git.Repositories
{
    /// <summary>
    /// Read-only access to one snapshot of files. Every member is asynchronous and accepts a
    /// cancellation token.
    /// </summary>
    public interface IReadOnlyFileSystem
    {
        Task<bool> FileExists(string name, CancellationToken cancellationToken);
        Task<string> GetFileText(string name, CancellationToken cancellationToken);
        Task<Stream> GetFileStream(string name,  CancellationToken cancellationToken);

        /// <summary>
        /// Returns the names and contents of the files in the given folder.
        /// </summary>
        Task<TextFile[]> GetFilesTextForPath(string path, CancellationToken cancellationToken);

        /// <summary>
        /// Finds all files in the file system. All paths are returned relative to the root of the file system.
        /// Paths include the full path from the root of the file system e.g. path/to/a/file.txt
        /// </summary>
        Task<ListFilePathsResult> ListAllFilePaths(CancellationToken cancellationToken);
    }
}
