using System.Diagnostics.CodeAnalysis;
using Octokit;

namespace Octopus.Git.Repositories.GitHub;

public static class RepositoryContentExtensionMethods
{
    /// <summary>
    /// True only for a single file entry whose Content is present, which is what a file-path lookup
    /// returns.
    /// </summary>
    public static bool IsFileResponse(this IReadOnlyList<RepositoryContent> contents, [NotNullWhen(true)] out RepositoryContent? file)
    {
        if (contents.Count == 1 && contents[0].Type.Value == ContentType.File && contents[0].Content != null)
        {
            file = contents[0];
            return true;
        }

        file = null;
        return false;
    }

    // The response from repository.Contents.GetAllContentsByRef can be file or submodule, but for our purposes we are only interested in the file blobs.
    // The content size, for submodules, is 0, no downloadurl, and there does not appear to be a way to identify via the API response that it is a submodule.
    // The chances for a false positive for other blob types is extremely low.
    public static bool IsFile(this RepositoryContent content)
    {
        // Requiring DownloadUrl filters out submodules, which otherwise look like files.
        return content.Type.Value == ContentType.File && content.DownloadUrl != null;
    }
}
