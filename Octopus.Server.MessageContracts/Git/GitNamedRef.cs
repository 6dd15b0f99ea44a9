namespace Octopus.Server.MessageContracts.Git;

/// <summary>A ref known by name, such as refs/pull/1/head; branches and tags are named refs too.</summary>
public class GitNamedRef : GitRef
{
    public GitNamedRef(string value) : base(value)
    {
    }
}
