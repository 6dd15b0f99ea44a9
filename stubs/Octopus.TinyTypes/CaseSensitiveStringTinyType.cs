// Stand-in for Octopus.TinyTypes (not served): a string tiny type that compares case by case.
using System;
using System.Collections.Generic;

namespace Octopus.TinyTypes;

public abstract class CaseSensitiveStringTinyType : TinyType<string>
{
    protected CaseSensitiveStringTinyType(string value) : base(value)
    {
    }

    protected override IEqualityComparer<string> EqualityComparer => StringComparer.Ordinal;

    protected override IComparer<string> Comparer => StringComparer.Ordinal;
}
