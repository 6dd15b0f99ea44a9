/*
 * String id type implementing IIdTinyType; the constructor passes a possibly null value straight
 * to the base type.
 */
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class ResourceSourceId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ResourceSourceId(string? value) : base(value)
    {
    }
}
