using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.ProjectGroups;

/// <summary>The id of a project group.</summary>
public class ProjectGroupId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ProjectGroupId(string value) : base(value)
    {
    }
}
