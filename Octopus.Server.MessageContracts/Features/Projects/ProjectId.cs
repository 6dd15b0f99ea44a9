using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects;

/// <summary>The id of a project.</summary>
public class ProjectId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ProjectId(string value) : base(value)
    {
    }
}
