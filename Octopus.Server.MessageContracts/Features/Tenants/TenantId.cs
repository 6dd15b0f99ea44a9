using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Tenants;

/// <summary>The id of a tenant.</summary>
public class TenantId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public TenantId(string value) : base(value)
    {
    }
}
