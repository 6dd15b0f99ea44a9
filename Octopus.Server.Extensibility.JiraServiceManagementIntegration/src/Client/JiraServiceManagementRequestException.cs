/*
 * Exception for failed Jira Service Management requests, with an optional HTTP status added to the
 * message.
 */
using System;
using System.Net;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;

internal class JiraServiceManagementRequestException : Exception
{
    public JiraServiceManagementRequestException() : base()
    {
    }
    
    public JiraServiceManagementRequestException(string message) : base(message)
    {
    }
    
    /// <summary>
    /// Puts the status in parentheses after the message, so "Not found" with
    /// HttpStatusCode.NotFound becomes "Not found (NotFound)".
    /// </summary>
    public JiraServiceManagementRequestException(HttpStatusCode code, string message) : this($"{message} ({code})")
    {
    }
}
