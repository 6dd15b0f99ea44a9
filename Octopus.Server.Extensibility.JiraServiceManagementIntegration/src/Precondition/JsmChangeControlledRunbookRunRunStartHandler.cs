/*
 * Attaches the shared change-controlled runbook-run start handling to Jira Service Management by
 * handing the JSM start task log appender to the base handler, together with the task log factory,
 * runbook run store and system log. It adds no behaviour of its own, so all start-time logic is in
 * the base class.
 */
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition
{
    class JsmChangeControlledRunbookRunRunStartHandler : ChangeControlledRunbookRunStartHandlerBase
    {
        public JsmChangeControlledRunbookRunRunStartHandler(
            ITaskLogFactory taskLogFactory,
            IDocumentStore<RunbookRun, string> runbookRunDocumentStore,
            JsmStartTaskLogAppender startTaskLogAppender,
            ISystemLog systemLog
        ) : base(
            taskLogFactory,
            runbookRunDocumentStore,
            startTaskLogAppender,
            systemLog
        )
        {
        }
    }
}
