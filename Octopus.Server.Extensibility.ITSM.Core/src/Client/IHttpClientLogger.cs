/*
 * Hooks for observing each outgoing HTTP request and its matching response.
 */
using System.Net.Http;

namespace Octopus.Server.Extensibility.ITSM.Core.Client;

public interface IHttpClientLogger
{
    void LogRequest(HttpRequestMessage requestMessage);

    void LogResponse(HttpResponseMessage responseMessage);
}
