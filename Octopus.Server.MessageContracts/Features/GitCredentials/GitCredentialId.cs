using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.GitCredentials;

/// <summary>The id of a Git credential.</summary>
public class GitCredentialId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public GitCredentialId(string value) : base(value)
    {
    }
}
