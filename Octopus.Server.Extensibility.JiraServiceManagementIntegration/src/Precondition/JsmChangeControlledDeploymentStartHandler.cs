/*
 * Attaches the shared change-controlled deployment start handling to Jira Service Management by
 * handing the JSM start task log appender to the base handler, together with the task log factory,
 * deployment store and system log. It adds no behaviour of its own, so all start-time logic lives
 * in the base class.
 */
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition
{
    class JsmChangeControlledDeploymentStartHandler : ChangeControlledDeploymentStartHandlerBase
    {
        public JsmChangeControlledDeploymentStartHandler(
            ITaskLogFactory taskLogFactory,
            IDocumentStore<Deployment, DeploymentId> deploymentDocumentStore,
            JsmStartTaskLogAppender startTaskLogAppender,
            ISystemLog systemLog
        ) : base(
            taskLogFactory,
            deploymentDocumentStore,
            startTaskLogAppender,
            systemLog
        )
        {
        }
    }
}
