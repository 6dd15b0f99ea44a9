using System;

namespace Octopus.Server.MessageContracts;

/// <summary>Marks a type that crosses the API or the bus as a message.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
public class MessageContractAttribute : Attribute
{
}
