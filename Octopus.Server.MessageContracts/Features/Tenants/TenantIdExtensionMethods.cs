/*
 * Turns a string into a TenantId; a null string gives null, which the attribute tells the
 * compiler.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Tenants;

public static class TenantIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static TenantId? ToTenantId(this string? value) => value == null ? null : new TenantId(value);
}
