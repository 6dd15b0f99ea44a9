namespace Octopus.Server.MessageContracts.Base;

/// <summary>The answer to a command or request sent over the API.</summary>
public interface IResponse
{
}
