namespace Octopus.Git.Repositories.GitHub.Caching
{
    /// <summary>
    /// Valid is 0, so an unset value reads as Valid.
    /// </summary>
    internal enum CachedGitHubDirectoryType
    {
        /// <summary>
        /// Cache a valid copy of the directory contents of the tree.
        /// </summary>
        Valid,
        /// <summary>
        /// The directory does not exist in the git tree
        /// </summary>
        NotFound,
        Invalid
    }

    internal interface ICachedGitHubObject
    {
        int Size { get; }
    }
}
