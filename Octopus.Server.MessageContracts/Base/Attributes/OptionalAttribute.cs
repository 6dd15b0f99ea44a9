namespace Octopus.Server.MessageContracts.Base.Attributes;

/// <summary>The same mark as <see cref="MessageContracts.Attributes.OptionalAttribute"/>, under the name the API's base contracts use.</summary>
public class OptionalAttribute : MessageContracts.Attributes.OptionalAttribute
{
}
