using System.Collections.Generic;

namespace Octopus.Server.Extensibility.HostServices.Web
{
    /// <summary>
    /// Adds named links to the API's root document.
    /// </summary>
    public interface IHomeLinksContributor
    {
        IDictionary<string, string> GetLinksToContribute();
    }
}
