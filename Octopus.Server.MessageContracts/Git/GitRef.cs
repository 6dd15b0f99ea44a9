using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Git;

/// <summary>A git reference as given: a commit, a branch, a tag, another named ref, or not yet known.</summary>
public abstract class GitRef : CaseSensitiveStringTinyType
{
    protected GitRef(string value) : base(value)
    {
    }
}
