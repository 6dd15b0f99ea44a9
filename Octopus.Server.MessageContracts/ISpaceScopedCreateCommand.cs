using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts;

/// <summary>A command that creates something within one space.</summary>
public interface ISpaceScopedCreateCommand : ISpaceScoped
{
}
