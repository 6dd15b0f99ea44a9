/*
 * Supplies the embedded-resource folders whose files an extension serves as static content.
 */
using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Content
{
    public interface IContributesStaticContentFolders
    {
        IEnumerable<StaticContentEmbeddedResourcesFolder> GetStaticContentFolders();
    }
}
