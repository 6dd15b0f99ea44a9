/*
 * Exposes the embedded resources under this class's namespace plus ".Static", in its own assembly,
 * as one static content folder.
 */
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Content;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Web;

internal class ServiceNowIntegrationStaticContentFolders : IContributesStaticContentFolders
{
    public IEnumerable<StaticContentEmbeddedResourcesFolder> GetStaticContentFolders()
    {
        var type = typeof(ServiceNowIntegrationStaticContentFolders);
        var assembly = type.Assembly;

        // The resource prefix is built from the namespace. Moving this class to another namespace
        // changes which embedded resources are served.
        return new[]
        {
            new StaticContentEmbeddedResourcesFolder("", assembly,type.Namespace + ".Static")
        };
    }
}
