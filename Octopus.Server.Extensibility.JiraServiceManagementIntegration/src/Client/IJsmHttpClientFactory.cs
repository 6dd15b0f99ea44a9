using Octopus.Server.Extensibility.ITSM.Core.Client;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;

/// <summary>
/// Creates the HTTP client for one Jira Service Management connection.
/// </summary>
public interface IJsmHttpClientFactory : IJsmFactory<IHttpClient>
{
}
