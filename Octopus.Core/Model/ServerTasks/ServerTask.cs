using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Model.Exceptions;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>
    /// A queued or running unit of server work, such as a deployment ("Deploy") or a runbook run
    /// ("RunbookRun"), with its arguments kept as JSON.
    /// </summary>
    public class ServerTask : IId, INamed
    {
        [JsonConstructor]
        public ServerTask(string id, string name, JObject arguments, DateTimeOffset queueTime)
        {
            Id = id;
            Name = name;
            Arguments = arguments;
            QueueTime = queueTime;
        }

        /// <summary>A task made by the server itself, such as the one that shows a saga's work.</summary>
        public ServerTask(SpaceId? spaceId, ServerTaskId serverTaskId, string taskName, string description, DateTimeOffset queuedAt, int weight, CorrelationId? correlationId = null)
            : this(serverTaskId.Value, taskName, new JObject(), queuedAt)
        {
            SpaceId = spaceId;
            Description = description;
            Weight = weight;
            CorrelationId = correlationId;
        }

        readonly List<DomainEvent> domainEvents = new();

        public string Id { get; private set; }
        public string Name { get; set; }
        public JObject Arguments { get; set; }
        public DateTimeOffset QueueTime { get; }
        public ServerTaskState State { get; set; } = ServerTaskState.Queued;
        public ProjectId? ProjectId { get; set; }
        public DeploymentEnvironmentId? EnvironmentId { get; set; }
        public TenantId? TenantId { get; set; }
        public string? RunbookId { get; set; }
        /// <summary>Told apart the log files of tasks that had the same id (the part after "_" in the file name).</summary>
        public string? LogDifferentiationToken { get; set; }
        public SpaceId? SpaceId { get; set; }
        public string Description { get; set; } = string.Empty;
        public string? ErrorMessage { get; set; }
        public ServerTaskId? ParentServerTaskId { get; set; }
        public int Weight { get; }
        public CorrelationId? CorrelationId { get; set; }
        public string? ServerNodeId { get; set; }
        public string? ServerVersion { get; set; }
        public ExecutionPipeline? ExecutionPipeline { get; private set; }
        public DateTimeOffset? StartTime { get; set; }
        public DateTimeOffset? CompletedTime { get; set; }
        public string? AdditionalDescription { get; init; }
        public int? DurationSeconds { get; init; }
        public bool HasWarningsOrErrors { get; init; }
        public DateTimeOffset? LastModified { get; private set; }
        public string? ConcurrencyTag { get; set; }

        /// <summary>
        /// The task's log is kept under its correlation id, or under its id where it has none.
        /// </summary>
        public CorrelationId GetCorrelationId() => CorrelationId ?? new(Id);

        public void ChangeArguments(IDictionary<string, object?> arguments, JsonSerializer serializer) => Arguments = JObject.FromObject(arguments, serializer);

        public void Queue() => State = ServerTaskState.Queued;

        public void StartExecuting(string serverVersion, DateTimeOffset startTime, ExecutionPipeline executionPipeline)
        {
            ServerVersion = serverVersion;
            StartTime = startTime;
            ExecutionPipeline = executionPipeline;
            State = ServerTaskState.Executing;
        }

        /// <summary>
        /// A task that has not started, or whose processor has taken the cancel in, is cancelled at
        /// once; a running one is Cancelling until its processor stops it.
        /// </summary>
        public void Cancel(bool hasBeenPickedUpByProcessor, DateTimeOffset now)
        {
            if (State.IsCompleted())
                throw new DomainException($"The task {Id} has already finished.");
            if (hasBeenPickedUpByProcessor || State == ServerTaskState.Queued)
            {
                State = ServerTaskState.Canceled;
                CompletedTime = now;
                domainEvents.Add(new ServerTaskCancelledDomainEvent(this));
                return;
            }
            State = ServerTaskState.Cancelling;
            domainEvents.Add(new ServerTaskCancellingDomainEvent(this));
        }

        public void Complete(DateTimeOffset now)
        {
            if (State.IsCompleted())
                throw new DomainException($"The task {Id} has already finished.");
            State = ServerTaskState.Success;
            CompletedTime = now;
            domainEvents.Add(new ServerTaskSucceededDomainEvent(this));
        }

        /// <summary>The domain events raised since last taken.</summary>
        public IReadOnlyList<DomainEvent> TakeDomainEvents()
        {
            var taken = domainEvents.ToArray();
            domainEvents.Clear();
            return taken;
        }
    }
}
