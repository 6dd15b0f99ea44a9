/*
 * Serves this assembly's embedded static resources at the root content path.
 */
using System.Collections.Generic;
using System.Reflection;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Content;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Web
{
    class GenericOidcStaticContentFolders : IContributesStaticContentFolders
    {
        public IEnumerable<StaticContentEmbeddedResourcesFolder> GetStaticContentFolders()
        {
            var type = typeof(GenericOidcStaticContentFolders);
            var assemblyOfContributor = type.GetTypeInfo().Assembly;
            // The resource prefix is the namespace plus ".Static", so embedded files must sit
            // under that resource path to be found.
            yield return new StaticContentEmbeddedResourcesFolder("", assemblyOfContributor, $"{type.Namespace}.Static");
        }
    }
}
