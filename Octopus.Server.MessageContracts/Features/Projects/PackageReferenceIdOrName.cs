using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects;

/// <summary>A package reference of an action, named by its id or by its name.</summary>
public class PackageReferenceIdOrName : CaseInsensitiveStringTinyType
{
    public PackageReferenceIdOrName(string value) : base(value)
    {
    }
}
