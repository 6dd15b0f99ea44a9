using System;

namespace Octopus.Server.MessageContracts.Attributes;

/// <summary>Marks a property of a message that a caller may leave out; the counterpart of [Required].</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class OptionalAttribute : Attribute
{
    public string? ErrorMessage { get; set; }
}
