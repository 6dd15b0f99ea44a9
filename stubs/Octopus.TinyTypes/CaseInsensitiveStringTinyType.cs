// Stand-in for Octopus.TinyTypes (not served): a string tiny type that compares ignoring case.
using System;
using System.Collections.Generic;

namespace Octopus.TinyTypes;

public abstract class CaseInsensitiveStringTinyType : TinyType<string>
{
    protected CaseInsensitiveStringTinyType(string value) : base(value)
    {
    }

    protected override IEqualityComparer<string> EqualityComparer => StringComparer.OrdinalIgnoreCase;

    protected override IComparer<string> Comparer => StringComparer.OrdinalIgnoreCase;
}
