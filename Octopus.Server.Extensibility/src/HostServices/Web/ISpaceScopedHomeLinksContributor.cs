using System.Collections.Generic;

namespace Octopus.Server.Extensibility.HostServices.Web;

/// <summary>
/// An extension's links for a space's root document, by name; each route keeps its {spaceId} placeholder.
/// </summary>
public interface ISpaceScopedHomeLinksContributor
{
    IDictionary<string, string> GetLinksToContribute();
}
