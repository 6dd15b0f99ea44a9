/*
 * Describes one commit to be made: files to write with their full text, paths to delete, a
 * message, an author and a committer.
 */
namespace Octopus.Git.Repositories;

public class GitCommitDefinition
{
    public GitCommitDefinition((string Path, string Contents)[] modified, string[] removed, string description,
        CommitAuthor author, CommitAuthor committer)
    {
        Modified = modified;
        Removed = removed;
        Description = description;
        Author = author;
        Committer = committer;
    }

    public (string Path, string Contents)[] Modified { get; }

    public string[] Removed { get; }

    public string Description { get; }

    public CommitAuthor Author { get; }

    public CommitAuthor Committer { get; }

    public bool HasChanges()
    {
        return this.TotalChanges() > 0;
    }

    /// <summary>
    /// Counts array entries, not distinct paths; for example, 2 modified plus 1 removed gives 3,
    /// and HasChanges is then true.
    /// </summary>
    public int TotalChanges()
    {
        return Modified.Length + Removed.Length;
    }
}
