// Stand-in for Octopus.CoreUtilities (a library of the product's maker, not served): the string
// helpers that the parts call, for variable expressions written as #{Name}.
using System.Text.RegularExpressions;

namespace Octopus.CoreUtilities.Extensions;

public static class StringExtensionMethods
{
    static readonly Regex OctostacheExpression = new(@"#\{[^}]+\}", RegexOptions.Compiled);

    public static bool ContainsAnOctostacheExpression(this string? value)
        => value != null && OctostacheExpression.IsMatch(value);

    public static string EncloseInOctostacheBraces(string name) => "#{" + name + "}";

    public static bool EqualsIgnoreCase(this string? value, string? other) => string.Equals(value, other, System.StringComparison.OrdinalIgnoreCase);
}
