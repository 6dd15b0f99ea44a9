/*
 * Holds the state of one container-log request: the IDs of the requesting user, the monitor
 * installation and the deployment, plus the fetched lines, an error and a completion flag. A
 * monitor fills it once, through AddLogLines or SetError, and either call marks it completed;
 * readers take copies of the lines. When sensitive values are supplied, lines pass through a
 * sensitive-value masker before being stored.
 */
using NodaTime;
using Octopus.Observability.Features.Session;
using Octopus.Observability.MessageContracts.Features.ContainerLogs;
using Octopus.Observability.MessageContracts.Features.Monitor;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.TinyTypes;

namespace Octopus.Observability.Features.ContainerLogs;

public class ContainerLogsSession : IKubernetesSession<ContainerLogSessionId>
{
    /// <summary>
    /// Every add and read goes through logLinesLock, and the list itself is never handed out.
    /// </summary>
    private readonly List<ContainerLogLineResource> logLines;
    private readonly object logLinesLock = new object();

    public ContainerLogsSession(ContainerLogSessionId sessionId, UserId userId,
        KubernetesMonitorInstallationId monitorInstallationId, DeploymentId resourceDeploymentId)
    {
        SessionId = sessionId;
        UserId = userId;
        MonitorInstallationId = monitorInstallationId;
        ResourceDeploymentId = resourceDeploymentId;
        logLines = new List<ContainerLogLineResource>();
    }

    /// <summary>
    /// Used when a stored session is deserialized; a missing logLines value becomes an empty list,
    /// so later adds and reads need no null check.
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    ContainerLogsSession(ContainerLogSessionId sessionId, UserId userId,
        KubernetesMonitorInstallationId monitorInstallationId, DeploymentId resourceDeploymentId,
        List<ContainerLogLineResource> logLines, MonitorErrorResource? error, bool isCompleted)
    {
        SessionId = sessionId;
        UserId = userId;
        MonitorInstallationId = monitorInstallationId;
        ResourceDeploymentId = resourceDeploymentId;
        this.logLines = logLines ?? new List<ContainerLogLineResource>();
        Error = error;
        IsCompleted = isCompleted;
    }
    public ContainerLogSessionId SessionId { get; private set; }
    
    public MonitorErrorResource? Error { get; private set; }
    
    public bool IsCompleted { get; private set; }
    public DeploymentId ResourceDeploymentId { get; private set; }
    public UserId UserId { get; private set; }
    public KubernetesMonitorInstallationId MonitorInstallationId { get; private set; }
    public IReadOnlyList<ContainerLogLineResource> LogLines
    {
        get
        {
            // Returns a copy taken under the lock, so callers can enumerate it while lines are
            // being added.
            lock (logLinesLock)
                return logLines.ToArray();
        }
    }
    
    public void AddLogLines(ICollection<ContainerLogLineResource> lines, SensitiveStringArray sensitiveValues)
    {
        // A session takes exactly one batch: after the first call, or after SetError, any further
        // call throws.
        if (IsCompleted)
            throw new InvalidOperationException($"Unable to add logs to a completed session {SessionId}");
        
        if (sensitiveValues.Value.Length > 0)
        {
            var sanitisedLogLines = new List<ContainerLogLineResource>();

            // The callback receives the masked output together with the timestamp passed to
            // SafeSanitize and collects a new line from them; the collected lines are added to the
            // session only after every input line has been processed.
            var masker = new Octopus.Shared.Diagnostics.SensitiveValueMasker<Instant>(
                (maskingOutput, timestamp) => { sanitisedLogLines.Add(new ContainerLogLineResource(timestamp, maskingOutput)); },
                sensitiveValues.Value, null);
            
            foreach (var logLine in lines)
            {
                masker.SafeSanitize(logLine.Message, logLine.Timestamp);
            }
            lock (logLinesLock)
                logLines.AddRange(sanitisedLogLines);
        }
        else
        {
            lock (logLinesLock)
                logLines.AddRange(lines);
        }
        IsCompleted = true;
    }

    public void SetError(MonitorErrorResource error)
    {
        Error = error;
        IsCompleted = true;
    }
}
