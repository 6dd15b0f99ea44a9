/*
 * Describes one saved ServiceNow connection: an id, a display name, the instance base URL, and
 * optional OAuth client and username credentials. Both secrets are held as SensitiveString, and
 * the three required strings default to empty.
 */
using Octopus.Data.Model;
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Domain;

[GenerateIDeepCloneable]
[GenerateIEquatable]
public class ServiceNowIntegrationConnection
{
    public string Id { get; set; } = string.Empty;
    
    public string ConnectionName { get; set; } = string.Empty;
    
    public string BaseUrl { get; set; } = string.Empty;
    
    public string? OAuthClientId { get; set; }

    public SensitiveString? OAuthClientSecret { get; set; }
    
    public string? Username { get; set; }
    
    public SensitiveString? UserPassword  { get; set; }
}
