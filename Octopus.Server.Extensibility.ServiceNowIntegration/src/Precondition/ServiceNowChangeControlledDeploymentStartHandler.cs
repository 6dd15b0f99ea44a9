/*
 * Binds the shared change-controlled deployment start handling to ServiceNow by supplying the
 * ServiceNow-specific start task-log appender. Task logs, deployment lookups and system logging
 * are passed unchanged to ChangeControlledDeploymentStartHandlerBase, which does the work.
 */
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition;

public class ServiceNowChangeControlledDeploymentStartHandler : ChangeControlledDeploymentStartHandlerBase
{
    public ServiceNowChangeControlledDeploymentStartHandler(ITaskLogFactory taskLogFactory,
        IDocumentStore<Deployment, DeploymentId> deploymentDocumentStore,
        ServiceNowStartTaskLogAppender startTaskLogAppender, Diagnostics.ISystemLog systemLog)
        : base(taskLogFactory, deploymentDocumentStore, startTaskLogAppender, systemLog)
    {
    }
}
