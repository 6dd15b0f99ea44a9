using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Tenants;

/// <summary>The name of a tenant.</summary>
public class TenantName : CaseInsensitiveStringTinyType
{
    public TenantName(string value) : base(value)
    {
    }
}
