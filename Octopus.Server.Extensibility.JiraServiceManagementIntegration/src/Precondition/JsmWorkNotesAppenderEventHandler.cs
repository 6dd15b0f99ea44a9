/*
 * Event handler that reuses the generic work notes handler with the JSM execution notes appender.
 * It gives the base read-only deployment and runbook run stores and the system log, and adds no
 * members of its own.
 */
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;

internal class JsmWorkNotesAppenderEventHandler : WorkNotesAppenderEventHandler
{
    public JsmWorkNotesAppenderEventHandler(
        IReadOnlyDocumentStore<Deployment, DeploymentId> deploymentDocumentStore,
        IReadOnlyDocumentStore<RunbookRun, string> runbookRunDocumentStore,
        JsmExecutionNotesAppender workNotesAppender,
        ISystemLog systemLog) : base(
        deploymentDocumentStore,
        runbookRunDocumentStore,
        workNotesAppender,
        systemLog)
    {
    }
}
