using System;
using Newtonsoft.Json.Linq;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>
    /// A queued or running unit of server work, such as a deployment ("Deploy") or a runbook run
    /// ("RunbookRun"), with its arguments kept as JSON.
    /// </summary>
    public class ServerTask : IId
    {
        public ServerTask(string id, string name, JObject arguments, DateTimeOffset queueTime)
        {
            Id = id;
            Name = name;
            Arguments = arguments;
            QueueTime = queueTime;
        }

        public string Id { get; }
        public string Name { get; }
        public JObject Arguments { get; }
        public DateTimeOffset QueueTime { get; }
        public ServerTaskState State { get; set; } = ServerTaskState.Queued;
        public ProjectId? ProjectId { get; set; }
        public DeploymentEnvironmentId? EnvironmentId { get; set; }
        public SpaceId? SpaceId { get; set; }
        public string Description { get; set; } = string.Empty;
        public string? ErrorMessage { get; set; }
        public ServerTaskId? ParentServerTaskId { get; set; }

        /// <summary>
        /// The task's log is kept under its id.
        /// </summary>
        public CorrelationId GetCorrelationId() => new(Id);
    }
}
