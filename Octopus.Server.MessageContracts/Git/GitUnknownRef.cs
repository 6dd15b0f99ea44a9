namespace Octopus.Server.MessageContracts.Git;

/// <summary>A ref given by a user, not yet resolved to a commit, branch or tag.</summary>
public class GitUnknownRef : GitRef
{
    public GitUnknownRef(string value) : base(value)
    {
    }
}
