namespace Octopus.Server.MessageContracts;

/// <summary>Marks a request message.</summary>
public interface IRequestMessageContract
{
}
