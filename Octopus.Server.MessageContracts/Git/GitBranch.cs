/*
 * A branch name, kept as a case-sensitive named git ref.
 */
namespace Octopus.Server.MessageContracts.Git;

public class GitBranch : GitNamedRef
{
    public GitBranch(string value) : base(value)
    {
    }
}
