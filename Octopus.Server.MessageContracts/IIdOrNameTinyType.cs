namespace Octopus.Server.MessageContracts;

/// <summary>A tiny type that holds either a document's id or its name.</summary>
public interface IIdOrNameTinyType
{
    string Value { get; }
}
