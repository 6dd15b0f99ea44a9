using System;

namespace Octopus.Server.MessageContracts.Base.Attributes;

/// <summary>Marks a property of a message whose meaning may still change.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
public class ExperimentalAttribute : Attribute
{
}
