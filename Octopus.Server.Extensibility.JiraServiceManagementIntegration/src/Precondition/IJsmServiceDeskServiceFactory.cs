using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;

/// <summary>
/// Creates the service-desk service for one Jira Service Management connection.
/// </summary>
public interface IJsmServiceDeskServiceFactory : IJsmFactory<IJsmServiceDeskService>
{
}
