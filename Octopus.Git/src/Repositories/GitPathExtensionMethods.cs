using System.IO;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Git.Repositories;

public static class GitPathExtensionMethods
{
    // Combines a base path with a path, but always to a forward slash, because that's what the caching assumes. Git always uses forward slashes.
    public static string CombineGitPath(this GitBasePath basePath, string path) => basePath.Value.CombineGitPath(path);

    // Combines a base path with a path, but always to a forward slash, because that's what the caching assumes. Git always uses forward slashes.
    public static string CombineGitPath(this string basePath, string path) => Path.Combine(basePath, path).Replace(Path.DirectorySeparatorChar, '/');

    // Splits a path into directory and file name, but always uses forward slashes, because that's what the caching assumes. Git always uses forward slashes.
    public static (string, string) SplitGitPath(this string path)
    {
        // A path with no folder part gives an empty folder name, which the cache lookup then uses
        // as the repository root; null from GetDirectoryName is turned into empty too.
        var folderName = (Path.GetDirectoryName(path) ?? "").Replace(Path.DirectorySeparatorChar, '/');
        var fileName = Path.GetFileName(path);
        
        return (folderName, fileName);
    }
}
