/*
 * Supplies the URIs of the stylesheets that an extension contributes.
 */
using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Content
{
    public interface IContributesCSS
    {
        IEnumerable<string> GetCSSUris();
    }
}
