namespace Octopus.Server.MessageContracts.Features.Targets;

/// <summary>The document of a deployment target; its id prefix is that of the non-abstract documents that implement it.</summary>
public interface ITarget
{
}
