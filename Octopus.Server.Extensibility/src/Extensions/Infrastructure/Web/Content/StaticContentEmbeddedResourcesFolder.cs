using System.Reflection;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Content
{
    /// <summary>
    /// Files embedded in an assembly under a resource namespace, served below a site path.
    /// </summary>
    public class StaticContentEmbeddedResourcesFolder
    {
        public StaticContentEmbeddedResourcesFolder(string siteBasePath, Assembly assembly, string resourcesNamespace)
        {
            SiteBasePath = siteBasePath;
            Assembly = assembly;
            ResourcesNamespace = resourcesNamespace;
        }

        public string SiteBasePath { get; }
        public Assembly Assembly { get; }
        public string ResourcesNamespace { get; }
    }
}
