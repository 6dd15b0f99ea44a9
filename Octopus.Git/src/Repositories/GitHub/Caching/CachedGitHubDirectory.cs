using System.Diagnostics.CodeAnalysis;
using Octokit;

namespace Octopus.Git.Repositories.GitHub.Caching;

class CachedGitHubDirectory : ICachedGitHubObject
{
    public int Size { get; }

    // Will be empty if the directory does not exist or is not a directory
    public CachedGitHubDirectoryFile[] Files { get; }
    public CachedGitHubDirectoryType Type { get; }

    /// <summary>
    /// Only Valid needs files; Invalid and NotFound get an empty array.
    /// </summary>
    CachedGitHubDirectory(CachedGitHubDirectoryType type, CachedGitHubDirectoryFile[]? files = null)
    {
        if (type == CachedGitHubDirectoryType.Valid && files == null)
            throw new ArgumentNullException(nameof(files), "Files cannot be null when the directory type is Valid.");
        
        Type = type;
        Files = files ?? Array.Empty<CachedGitHubDirectoryFile>();
        
        // Some estimate. Directories mostly point to other files of which we know the size is accurate
        // If the dictionary is empty, return size 1, some estimate again.
        // A dictionary cannot be 0 in size to avoid it being considered garbage and removed from the cache, thus rendering it useless
        Size = Files.Length != 0 ? Files.Sum(c => c.Size) : 1;
    }

    /// <summary>
    /// An empty list or a single-file response becomes Invalid, so a file path is never cached as a
    /// directory. Submodules and non-file entries are dropped.
    /// </summary>
    public static CachedGitHubDirectory FromContents(IReadOnlyList<RepositoryContent> contents)
    {
        if (contents.Count == 0 || contents.IsFileResponse(out _)) // We want to store only directory contents
            return new CachedGitHubDirectory(CachedGitHubDirectoryType.Invalid);

        var files = contents
            .Where(c => c.IsFile())
            .Select(c => new CachedGitHubDirectoryFile(c))
            .ToArray();
        return new CachedGitHubDirectory(CachedGitHubDirectoryType.Valid, files);
    }

    public static CachedGitHubDirectory NotFound() => new(CachedGitHubDirectoryType.NotFound);

    /// <summary>
    /// Name match ignores case; Invalid and NotFound directories never return a file.
    /// </summary>
    public bool TryGetFile(string fileName, [NotNullWhen(true)] out CachedGitHubDirectoryFile? file)
    {
        if (Type != CachedGitHubDirectoryType.Valid)
        {
            file = null;
            return false;
        }

        file = Files.FirstOrDefault(f => f.Name.Equals(fileName, StringComparison.OrdinalIgnoreCase));
        return file != null;
    }
}
