/*
 * Raised for failed ServiceNow requests. The status-code constructor merges the code and message
 * into one text through the shared ITSM helper.
 */
using Octopus.Server.Extensibility.ITSM.Core.Client;

namespace Octopus.Server.Extensibility.ServiceNowIntegration;

public class ServiceNowRequestException : Exception
{
    public ServiceNowRequestException()
    {
    }

    public ServiceNowRequestException(string message) : base(message)
    {
    }

    public ServiceNowRequestException(System.Net.HttpStatusCode code, string message) : this(ExceptionHelper.GetHttpExceptionMessage(code, message))
    {
    }
}
