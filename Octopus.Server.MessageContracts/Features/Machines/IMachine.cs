namespace Octopus.Server.MessageContracts.Features.Machines;

/// <summary>The document of a machine (target or worker); its id prefix is that of the non-abstract documents that implement it.</summary>
public interface IMachine
{
}
