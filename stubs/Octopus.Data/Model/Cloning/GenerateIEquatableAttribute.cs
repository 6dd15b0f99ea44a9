// Stand-in for Octopus.Data (a library of the product's maker, not served): marks a class whose Equals is written beside it (no source generator here).
using System;

namespace Octopus.Data.Model.Cloning;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class GenerateIEquatableAttribute : Attribute
{
}
