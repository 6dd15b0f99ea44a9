/*
 * Stored connection details for one Jira Service Management site. The attributes request generated
 * deep-clone and equality code, and the token is held as a sensitive string.
 */
using Octopus.Data.Model;
using Octopus.Data.Model.Cloning;
using Octopus.Data.Model.Equatable;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

[GenerateIDeepCloneable, GenerateIEquatable]
public partial class Connection
{
    public string Id { get; set; } = string.Empty;
    public string ConnectionName { get; set; } = string.Empty;
    public string BaseUrl { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public SensitiveString? Token { get; set; }
}
