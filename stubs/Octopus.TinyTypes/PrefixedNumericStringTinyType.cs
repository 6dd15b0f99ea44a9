// Stand-in for Octopus.TinyTypes (not served): an id such as "Artifacts-12", the prefix followed by
// a number; ordered by that number, equal ignoring case.
using System;
using System.Collections.Generic;

namespace Octopus.TinyTypes;

public abstract class PrefixedNumericStringTinyType : CaseInsensitiveStringTinyType
{
    protected PrefixedNumericStringTinyType(string value, string prefix) : base(value)
    {
        Prefix = prefix;
    }

    public string Prefix { get; }

    protected override IComparer<string> Comparer => Comparer<string>.Create((a, b) =>
        TryNumber(a) is { } x && TryNumber(b) is { } y ? x.CompareTo(y) : StringComparer.OrdinalIgnoreCase.Compare(a, b));

    long? TryNumber(string value)
        => value.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase) && long.TryParse(value.AsSpan(Prefix.Length), out var n) ? n : null;
}
