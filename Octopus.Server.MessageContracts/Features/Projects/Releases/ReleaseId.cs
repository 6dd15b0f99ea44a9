using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

/// <summary>The id of a release.</summary>
public class ReleaseId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ReleaseId(string value) : base(value)
    {
    }
}
