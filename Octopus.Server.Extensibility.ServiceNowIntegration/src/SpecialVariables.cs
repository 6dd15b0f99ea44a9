/*
 * Holds the variable names under which ServiceNow change request details and connection parameters
 * are exposed. Every name is rooted at "Octopus.ServiceNow".
 */
namespace Octopus.Server.Extensibility.ServiceNowIntegration;
public static class SpecialVariables
{
    public static readonly string ChangeRequestNumber = "Octopus.ServiceNow.ChangeRequest.Number";
    /// <summary>
    /// The value ends in SysId, so this name carries the change request's sys id.
    /// </summary>
    public static readonly string ChangeRequestId = "Octopus.ServiceNow.ChangeRequest.SysId";
    
    public static readonly string ServiceNowVariablePrefix = "Octopus.ServiceNow.Field";

    /// <summary>
    /// Groups the connection-level names. All its fields are static, so they are read without an
    /// instance.
    /// </summary>
    public class ConnectionParameters
    {
        public static readonly string Id = "Octopus.ServiceNow.Connection.Id";
        public static readonly string Name = "Octopus.ServiceNow.Connection.Name";
        public static readonly string BaseUrl = "Octopus.ServiceNow.Connection.BaseUrl";
        public static readonly string OAuthClientId = "Octopus.ServiceNow.Connection.OAuthClientId";
        public static readonly string OauthClientSecret = "Octopus.ServiceNow.Connection.OAuthClientSecret";
        public static readonly string Username = "Octopus.ServiceNow.Connection.Username";
        public static readonly string Password = "Octopus.ServiceNow.Connection.Password";
    }
}
