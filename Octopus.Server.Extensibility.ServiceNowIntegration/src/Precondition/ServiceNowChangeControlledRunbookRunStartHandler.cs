/*
 * Runbook-run counterpart of the deployment start handler. It hands the runbook-run document store
 * and the ServiceNow start task-log appender to ChangeControlledRunbookRunStartHandlerBase, which
 * holds all the behaviour, and adds nothing else.
 */
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition;

public class ServiceNowChangeControlledRunbookRunStartHandler : ChangeControlledRunbookRunStartHandlerBase
{
    public ServiceNowChangeControlledRunbookRunStartHandler(ITaskLogFactory taskLogFactory,
        IDocumentStore<RunbookRun, string> runbookRunDocumentStore, ServiceNowStartTaskLogAppender startTaskLogAppender,
        Diagnostics.ISystemLog systemLog) : base(taskLogFactory, runbookRunDocumentStore, startTaskLogAppender,
        systemLog)
    {
    }
}
