/*
 * A Git exception with a single message quoting the missing ref's name; the GitRef overload quotes
 * its Value unchanged.
 */
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Git;

public class GitRefNotFoundException : GitException
{
    public GitRefNotFoundException(string gitRefName) : base(
        new[] { $"No git resource with the name '{gitRefName}' exists in the repository." })
    {
    }

    public GitRefNotFoundException(GitRef gitRef) : this(gitRef.Value)
    {
    }
}
