/*
 * Builds a new connection with the same id, name, base URL, username and token. Each property
 * value is assigned as it is, not cloned itself.
 */
using Octopus.Data.Model.Cloning;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

public partial class Connection : IDeepCloneable<Connection>
{
    public Connection DeepClone() => new()
    {
        Id = Id,
        ConnectionName = ConnectionName,
        BaseUrl = BaseUrl,
        Username = Username,
        Token = Token
    };
}
