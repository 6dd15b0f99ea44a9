/*
 * Builds error text from an HTTP response by reading its body and appending the status code's
 * name, so a 404 whose body is "Not found" becomes "Not found (NotFound)".
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Server.Extensibility.ITSM.Core.Client
{
    public static class ExceptionHelper
    {
        public static async Task<string> GetHttpExceptionMessage(HttpResponseMessage response, CancellationToken ctx)
        {
            var statusCode = response.StatusCode;
            var message = await response.Content.ReadAsStringAsync(ctx);
            return GetHttpExceptionMessage(statusCode, message);
        }

        public static string GetHttpExceptionMessage(HttpStatusCode statusCode, string message)
        {
            return $"{message} ({statusCode})";
        }
    }
}
