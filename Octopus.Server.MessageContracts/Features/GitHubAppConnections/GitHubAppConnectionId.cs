using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.GitHubAppConnections;

/// <summary>The id of a GitHub App connection.</summary>
public class GitHubAppConnectionId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public GitHubAppConnectionId(string value) : base(value)
    {
    }
}
