using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Git;

/// <summary>The folder of a repository that a project's files are kept under.</summary>
public class GitBasePath : CaseSensitiveStringTinyType
{
    public GitBasePath(string value) : base(value)
    {
    }
}
