/*
 * A tag name, kept as a case-sensitive named git ref.
 */
namespace Octopus.Server.MessageContracts.Git;

public class GitTag : GitNamedRef
{
    public GitTag(string value) : base(value)
    {
    }
}
