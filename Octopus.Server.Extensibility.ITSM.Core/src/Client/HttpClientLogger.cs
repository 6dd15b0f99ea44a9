/*
 * Writes trace log lines for outgoing HTTP requests and their responses. Only the URI's path and
 * query are logged, never its host, and responses show the numeric status and its name, e.g.
 * "Received HTTP 404 (NotFound) from GET /api/x".
 */
using System.Net.Http;
using Octopus.Diagnostics;

namespace Octopus.Server.Extensibility.ITSM.Core.Client
{
    public class HttpClientLogger : IHttpClientLogger
    {
        readonly ISystemLog systemLog;

        public HttpClientLogger(ISystemLog systemLog)
        {
            this.systemLog = systemLog;
        }

        public void LogRequest(HttpRequestMessage requestMessage)
        {
            var message = $"Sending HTTP {requestMessage.Method} to {requestMessage.RequestUri?.PathAndQuery}";
            systemLog.Trace(message);
        }

        public void LogResponse(HttpResponseMessage responseMessage)
        {
            var request = responseMessage.RequestMessage;
            var message = $"Received HTTP {((int) responseMessage.StatusCode)} ({responseMessage.StatusCode}) from {request.Method} {request.RequestUri?.PathAndQuery}";
            systemLog.Trace(message);
        }
    }
}
