using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Git;

/// <summary>A Git reference not yet known to be a branch, a tag or a commit.</summary>
public class GitUnknownRef : CaseSensitiveStringTinyType
{
    public GitUnknownRef(string value) : base(value)
    {
    }
}
