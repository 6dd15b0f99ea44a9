namespace Octopus.Server.MessageContracts;

/// <summary>A tiny type that holds a document's id.</summary>
public interface IIdTinyType
{
    string Value { get; }
}
