/*
 * Defines JSON shapes for checking a ServiceNow connection: a result wrapper holding a connection
 * string, an OAuth token response with snake_case field names, and a system-scoped request
 * carrying a URL and plain-string credentials.
 */
using Newtonsoft.Json;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Domain;

public class ConnectivityCheckDetail
{
    [JsonProperty("connection")]
    public string? Connection { get; set; }
}

public class ConnectivityCheckResult
{
    [JsonProperty("result")]
    public ConnectivityCheckDetail? Result { get; set; }
}

public class OAuthResponse
{
    [JsonProperty("access_token")]
    public string? AccessToken { get; set; }
    
    [JsonProperty("refresh_token")]
    public string? RefreshToken { get; set; }

    [JsonProperty("token_type")]
    public string? TokenType { get; set; }

    /// <summary>
    /// ExpiresIn is a non-nullable int, so a response without expires_in reads as 0.
    /// </summary>
    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }
}

public class ServiceNowConnectionCheckRequest : ISystemScoped
{
    public string? Id { get; set; }
    public string? BaseUrl { get; set; }
    public string? Username { get; set; }
    public string? UserPassword { get; set; }
    public string? OAuthClientId { get; set; }
    public string? OAuthClientSecret { get; set; }
}
