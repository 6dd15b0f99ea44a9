using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;

namespace Octopus.Server.Extensibility.ITSM.Core.Client;

/// <summary>
/// An HTTP client factory whose clients write every ITSM request and response to the log.
/// </summary>
public interface ILoggingHttpClientFactory : IOctopusHttpClientFactory
{
}
