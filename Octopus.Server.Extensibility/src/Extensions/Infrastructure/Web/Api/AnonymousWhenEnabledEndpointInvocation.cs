using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api
{
    /// <summary>
    /// Open to anyone, signed in or not, while the extension that owns the store is enabled.
    /// </summary>
    public class AnonymousWhenEnabledEndpointInvocation<TStore> : IEndpointInvocation
        where TStore : IExtensionConfigurationStore
    {
        public bool CanInvoke(HttpContext context) => context.RequestServices.GetRequiredService<TStore>().GetIsEnabled();
    }
}
