using Octokit;

namespace Octopus.Git.Repositories.GitHub.Caching;

class CachedGitHubDirectoryFile
{
    public string Name { get; }
    public string BlobSha { get; }
    public int Size { get; }

    internal CachedGitHubDirectoryFile(RepositoryContent content)
    {
        if (content.Type != ContentType.File)
            throw new InvalidOperationException($"Cannot create a {nameof(CachedGitHubDirectoryFile)} for a content that is not a file. Type: {content.Type}");

        Name = content.Name;
        BlobSha = content.Sha;
        // Char count * 2. No need to count Size of DownloadUrl because GitHub servers are assumed to be trusted and it will always refer back to the cached blob
        // No need to add Size as char[] because its byte size is Name.Length if encoding to UTF-8
        Size = (Name.Length + BlobSha.Length) * 2;
    }
}
