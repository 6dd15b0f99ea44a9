using System.Linq;

namespace Octopus.Server.MessageContracts.Git;

public class GitCommit : GitRef
{
    public GitCommit(string value) : base(value)
    {
    }

    /// <summary>True for a full commit hash: 40 (SHA-1) or 64 (SHA-256) hexadecimal characters.</summary>
    public static bool LooksLikeACommit(string value) =>
        value is { Length: 40 or 64 } && value.All(char.IsAsciiHexDigit);
}
