using System;

namespace Octopus.Core.Model;

/// <summary>Marks a document whose id is made of its prefix and other ids, which an import translates as a whole.</summary>
[AttributeUsage(AttributeTargets.Class)]
public class CompoundIdAttribute(string prefix) : Attribute
{
    public string Prefix { get; } = prefix;
}
