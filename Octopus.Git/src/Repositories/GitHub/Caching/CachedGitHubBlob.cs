using System.Text;
using Octokit;

namespace Octopus.Git.Repositories.GitHub.Caching;

class CachedGitHubBlob : ICachedGitHubObject
{
    public string Sha { get; }

    public byte[] Content { get; }

    // Sha is a string of hex characters, so char count * 2 is a good enough estimate.
    // No need to add Size as char[] because its byte size is Content.Length if encoding to UTF-8
    public int Size => Sha.Length * 2 + Content.Length;

    internal CachedGitHubBlob(Blob blob)
    {
        // Content must be Base64 so FromBase64String can decode it.
        if (blob.Encoding != EncodingType.Base64)
            throw new ArgumentException("Expected GitHub encoding to be Base64");

        Sha = blob.Sha;
        Content = Convert.FromBase64String(blob.Content);
    }

    internal string DecodeContent() => Encoding.UTF8.GetString(Content);
}
