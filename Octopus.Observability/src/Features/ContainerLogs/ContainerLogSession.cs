/*
 * Holds the state of one container log request: the requesting user and monitor, a growing buffer
 * of log lines, an error and a completion flag. The user and monitor IDs stay private and are
 * checked only through the two Validate methods. Log lines are appended and copied under a single
 * lock, so the monitor writing lines and the user reading them can run at the same time.
 */
using System.Collections.Generic;
using Octopus.Observability.MessageContracts.Features.ContainerLogs;
using Octopus.Observability.MessageContracts.Features.Monitor;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.TinyTypes;

namespace Octopus.Observability.Features.ContainerLogs
{
    public class ContainerLogSession
    {
        readonly UserId userId;
        readonly KubernetesMonitorInstallationId monitorInstallationId;
        /// <summary>
        /// Guarded by logLinesLock and never handed out directly, only copied.
        /// </summary>
        readonly List<ContainerLogLineResource> logLines;
        readonly object logLinesLock = new object();

        public ContainerLogSession(
            ContainerLogSessionId sessionId,
            UserId userId,
            KubernetesMonitorInstallationId monitorInstallationId,
            DeploymentId resourceDeploymentId)
        {
            SessionId = sessionId;
            ResourceDeploymentId = resourceDeploymentId;
            this.userId = userId;
            this.monitorInstallationId = monitorInstallationId;
            logLines = new List<ContainerLogLineResource>();
        }

        public ContainerLogSessionId SessionId { get; }
        public MonitorErrorResource Error { get; private set; }
        public bool IsCompleted { get; private set; }
        /// <summary>
        /// Has a private setter, but it is only assigned in the constructor here.
        /// </summary>
        public DeploymentId ResourceDeploymentId { get; private set; }

        /// <summary>
        /// Callers get a read-only snapshot of the list, so lines added later do not show up through a
        /// view obtained earlier.
        /// </summary>
        public IReadOnlyList<ContainerLogLineResource> GetLogLines()
        {
            lock (logLinesLock)
            {
                return new List<ContainerLogLineResource>(logLines).AsReadOnly();
            }
        }

        /// <summary>
        /// The whole batch is appended under the lock, so a concurrent GetLogLines copy sees either
        /// none of it or all of it.
        /// </summary>
        public void AddLogLines(ICollection<ContainerLogLineResource> lines)
        {
            lock (logLinesLock)
            {
                logLines.AddRange(lines);
            }
        }

        public void SetError(MonitorErrorResource error)
        {
            Error = error;
        }

        public void SetCompleted()
        {
            IsCompleted = true;
        }

        /// <summary>
        /// Compares with the == operator of UserId; the manager throws when this returns false.
        /// </summary>
        public bool ValidateUserIdentity(UserId user)
        {
            return userId == user;
        }

        public bool ValidateMonitorIdentity(
            KubernetesMonitorInstallationId installationId)
        {
            return monitorInstallationId == installationId;
        }
    }
}
