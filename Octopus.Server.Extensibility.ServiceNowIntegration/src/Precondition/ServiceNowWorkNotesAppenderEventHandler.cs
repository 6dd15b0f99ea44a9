/*
 * Binds the generic work-notes event handler to ServiceNow. It passes the deployment and runbook
 * run stores, the concrete ServiceNowExecutionNotesAppender and the system log to the base
 * constructor and adds no behaviour of its own.
 */
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Core.Features.Runbooks.MessageContracts;
using Octopus.Core.Model.Projects;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition
{
    public class ServiceNowWorkNotesAppenderEventHandler : WorkNotesAppenderEventHandler
    {
        /// <summary>
        /// Takes the concrete appender class rather than an interface, so that class itself must be
        /// resolvable.
        /// </summary>
        public ServiceNowWorkNotesAppenderEventHandler(IReadOnlyDocumentStore<Deployment, DeploymentId> deploymentDocumentStore,
            IReadOnlyDocumentStore<RunbookRun, string> runbookRunDocumentStore, ServiceNowExecutionNotesAppender workNotesAppender, ISystemLog systemLog)
            : base(deploymentDocumentStore, runbookRunDocumentStore, workNotesAppender, systemLog)
        {
        }
    }
}
