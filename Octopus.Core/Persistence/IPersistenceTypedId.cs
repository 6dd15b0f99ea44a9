namespace Octopus.Core.Persistence;

/// <summary>An id that tells where its document is kept; stored as its legacy string form.</summary>
public interface IPersistenceTypedId
{
    string ToLegacyStringId();
}
