using Octopus.Data.Model;

namespace Octopus.Core.Model.NuGet;

/// <summary>A package of the built-in feed, as its index keeps it.</summary>
public class IndexedPackage(string id) : IId
{
    public string Id { get; private set; } = id;
}
