/*
 * Holds the variable names under which Jira Service Management change request and connection
 * details are exposed, all sharing the Octopus.JiraServiceManagement prefix.
 */
namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration;

public class SpecialVariables
{
    public static readonly string ChangeRequestNumber = "Octopus.JiraServiceManagement.ChangeRequest.Number";
    public static readonly string ChangeRequestId = "Octopus.JiraServiceManagement.ChangeRequest.Id";

    /// <summary>
    /// This is a prefix rather than a complete variable name.
    /// </summary>
    public static readonly string JiraServiceManagementVariablePrefix = "Octopus.JiraServiceManagement.Field";

    /// <summary>
    /// Names for each field of a connection, including its token.
    /// </summary>
    public class ConnectionParameters
    {
        public static readonly string Id = "Octopus.JiraServiceManagement.Connection.Id";
        public static readonly string Name = "Octopus.JiraServiceManagement.Connection.Name";
        public static readonly string BaseUrl = "Octopus.JiraServiceManagement.Connection.BaseUrl";
        public static readonly string Username = "Octopus.JiraServiceManagement.Connection.Username";
        public static readonly string Token = "Octopus.JiraServiceManagement.Connection.Token";
    }
}
