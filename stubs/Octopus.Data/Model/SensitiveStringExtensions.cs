// Stand-in for Octopus.Data (a library of the product's maker, not served): turns a plain string into a sensitive one.
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Data.Model;

public static class SensitiveStringExtensions
{
    [return: NotNullIfNotNull(nameof(value))]
    public static SensitiveString? ToSensitiveString(this string? value) => value == null ? null : new SensitiveString(value);
}
