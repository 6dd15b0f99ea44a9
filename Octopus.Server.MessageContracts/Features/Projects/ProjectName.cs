using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects;

/// <summary>The name of a project.</summary>
public class ProjectName : CaseInsensitiveStringTinyType
{
    public ProjectName(string value) : base(value)
    {
    }
}
