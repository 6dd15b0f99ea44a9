// Stand-in for Octopus.Data (a library of the product's maker, not served): marks the cloner used by default for its assembly.
using System;

namespace Octopus.Data.Model.Cloning;

[AttributeUsage(AttributeTargets.Class)]
public class DefaultDeepClonerAttribute : Attribute
{
}
