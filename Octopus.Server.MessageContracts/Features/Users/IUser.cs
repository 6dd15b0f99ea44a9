namespace Octopus.Server.MessageContracts.Features.Users;

/// <summary>The document of a user; its id prefix is that of the non-abstract documents that implement it.</summary>
public interface IUser
{
}
