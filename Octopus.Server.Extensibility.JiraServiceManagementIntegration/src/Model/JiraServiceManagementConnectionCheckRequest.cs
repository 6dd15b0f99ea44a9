/*
 * Request body for testing a connection; every field, including the token, is a nullable plain
 * string.
 */
using Octopus.Server.MessageContracts;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;
public class JiraServiceManagementConnectionCheckRequest : ISystemScoped
{
    public string? Id { get; set; }
    public string? BaseUrl { get; set; }
    public string? Username { get; set; }
    
    public string? Token { get; set; }
}
