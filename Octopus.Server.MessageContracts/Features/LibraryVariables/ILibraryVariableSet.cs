namespace Octopus.Server.MessageContracts.Features.LibraryVariables;

/// <summary>The document of a library variable set; its id prefix is that of the non-abstract documents that implement it.</summary>
public interface ILibraryVariableSet
{
}
