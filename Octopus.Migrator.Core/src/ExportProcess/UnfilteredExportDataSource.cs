/*
 * Supplies the exporter with source documents as one array per document type, all read through the
 * raw read query executor given at construction. Most public methods delegate to one of two
 * generic helpers, which log the type name and read the whole query into memory. The license and
 * SMTP settings are instead loaded as single records by their fixed ids. Tenant variables and
 * events are the only reads that narrow their results, by tenant and by space. Many methods are
 * virtual, so a subclass can replace the read for one document type and inherit the rest.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model;
using Octopus.Core.Model.Accounts.Spaces;
using Octopus.Core.Model.Configuration;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Events;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Model.Installation;
using Octopus.Core.Model.Lifecycles;
using Octopus.Core.Model.Machines;
using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Core.Model.Machines.Workers;
using Octopus.Core.Model.Policies;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Model.Subscriptions;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Model.Users;
using Octopus.Core.Model.Variables;
using Octopus.Core.Model.WorkerPools;
using Octopus.Core.RelationalStorage;
using Octopus.Data.Model;
using Octopus.Diagnostics;
using Serilog;
using Feed = Octopus.Core.Model.Feeds.Feed;

namespace Octopus.Migrator.Core.ExportProcess
{
    /// <summary>
    /// Reads every document of each type from the source store, with no project or release filter.
    /// </summary>
    public class UnfilteredExportDataSource : IExportDataSource
    {
        /// <summary>
        /// Every read in the class goes through this one executor, so all results come from the
        /// same transaction; this class never disposes it.
        /// </summary>
        readonly IRawReadQueryExecutor transaction;
        readonly ISystemLog systemLog;

        public UnfilteredExportDataSource(IRawReadQueryExecutor transaction, ISystemLog systemLog)
        {
            this.transaction = transaction; 
            this.systemLog = systemLog;
        }

        /// <summary>
        /// Logs the type name before loading so progress shows in the system log; the whole table
        /// is read into memory.
        /// </summary>
        T[] Get<T>() where T : class, IId
        {
            // typeof(T) interpolates as the full type name, for example "Loading
            // Octopus.Core.Model.Projects.Project...".
            systemLog.Info($"Loading {typeof(T)}...");
            // ToArray runs the query at once, so the caller gets a complete in-memory array and
            // not a lazy query tied to the transaction.
            return transaction.Query<T>().ToArray();
        }

        /// <summary>
        /// Overload for documents whose key is a typed id instead of a plain string.
        /// </summary>
        TDocument[] Get<TDocument, TKey>()
            where TDocument : class, IId<TKey>
        {
            systemLog.Info($"Loading {typeof(TDocument)}...");
            return transaction.Query<TDocument>().ToArray();
        }

        /// <summary>
        /// The virtual methods can be overridden one by one, while the non-virtual ones such as API
        /// keys, spaces, teams and users always read every record.
        /// </summary>
        public virtual SpaceAccount[] GetSpaceAccounts()
        {
            return Get<SpaceAccount>();
        }

        public virtual ActionTemplate[] GetActionTemplates()
        {
            return Get<ActionTemplate>();
        }

        public virtual ActionTemplateVersion[] GetActionTemplateVersions()
        {
            return Get<ActionTemplateVersion>();
        }

        public ApiKey[] GetApiKeys()
        {
            return Get<ApiKey>();
        }

        /// <summary>
        /// Loads only the global server certificate record, giving an empty array when it is not
        /// present.
        /// </summary>
        public CertificateConfiguration[] GetCertificateConfiguration()
        {
            systemLog.Info("Loading Octopus Server certificate...");
            return transaction.LoadMany<CertificateConfiguration>(new[]{CertificateConfiguration.GlobalId}).ToArray();
        }

        public Certificate[] GetCertificates()
        {
            return Get<Certificate>();
        }

        public virtual CommunityActionTemplate[] GetCommunityActionTemplates()
        {
            return Get<CommunityActionTemplate>();
        }

        /// <summary>
        /// The typed-key overload is used because deployments are keyed by DeploymentId.
        /// </summary>
        public virtual Octopus.Core.Model.Projects.Deployment[] GetDeployments()
        {
            return Get<Octopus.Core.Model.Projects.Deployment, Server.MessageContracts.Features.Projects.Releases.Deployments.DeploymentId>();
        }

        public virtual StaticDeploymentEnvironment[] GetEnvironments()
        {
            return Get<StaticDeploymentEnvironment>();
        }

        public virtual WorkerPool[] GetWorkerPools()
        {
            return Get<WorkerPool>();
        }

        public virtual Feed[] GetFeeds()
        {
            return Get<Feed>();
        }

        public virtual Proxy[] GetProxies()
        {
            return Get<Proxy>();
        }

        public virtual LibraryVariableSet[] GetLibraryVariableSets()
        {
            return Get<LibraryVariableSet>();
        }

        public License GetLicense()
        {
            // Reads one record by its fixed id instead of querying a table, so nothing is logged
            // and a single object is returned, not an array.
            return transaction.Load<License>(License.CurrentId);
        }

        public virtual Lifecycle[] GetLifecycles()
        {
            return Get<Lifecycle>();
        }

        public virtual MachinePolicy[] GetMachinePolicies()
        {
            return Get<MachinePolicy>();
        }

        public virtual DeploymentTarget[] GetMachines()
        {
            return Get<DeploymentTarget>();
        }

        public virtual Worker[] GetWorkers()
        {
            return Get<Worker>();
        }

        public virtual ProjectGroup[] GetProjectGroups()
        {
            return Get<ProjectGroup>();
        }
        
        public virtual Project[] GetProjects()
        {
            return Get<Project>();
        }

        public virtual Octopus.Core.Model.Projects.Release[] GetReleases()
        {
            // Releases are keyed by ReleaseId, so the typed-key overload is needed, as for
            // deployments.
            return Get<Octopus.Core.Model.Projects.Release, Server.MessageContracts.Features.Projects.Releases.ReleaseId>();
        }

        public Octopus.Core.Model.ServerTasks.ServerTask[] GetServerTasks()
        {
            return Get<Octopus.Core.Model.ServerTasks.ServerTask>();
        }

        public Octopus.Core.Model.Smtp.SmtpConfiguration GetSmtpConfiguration()
        {
            systemLog.Info("Loading SMTP configuration...");
            // Follows the same single-record pattern as the license, but logs a line first.
            return transaction.Load<Octopus.Core.Model.Smtp.SmtpConfiguration>(Octopus.Core.Model.Smtp.SmtpConfiguration.SingletonId);
        }

        public virtual Subscription[] GetSubscriptions()
        {
            return Get<Subscription>();
        }

        public Space[] GetSpaces()
        {
            return Get<Space>();
        }

        public ScopedUserRole[] GetScopedUserRoles()
        {
            return Get<ScopedUserRole>();
        }

        public Team[] GetTeams()
        {
            return Get<Team>();
        }

        public virtual Tenant[] GetTenants()
        {
            return Get<Tenant>();
        }

        /// <summary>
        /// Unlike the other methods this filters, returning only the variables of one tenant, and
        /// is called once per tenant.
        /// </summary>
        public virtual TenantVariable[] GetTenantVariables(Server.MessageContracts.Features.Tenants.TenantId tenantId)
        {
            systemLog.Info("Loading tenant variables...");
            // The tenant filter is part of the query before ToArray, so only rows whose TenantId
            // equals the given id end up in the array.
            return transaction.Query<TenantVariable>().Where(tv => tv.TenantId == tenantId).ToArray();
        }

        public Event[] GetEventsInSpaces(IEnumerable<Space> spaces)
        {
            systemLog.Info("Loading events...");
            // The space ids are collected into a list once, so each event is checked against this
            // list instead of the spaces being enumerated again.
            var spaceIds = spaces.Select(s => s.Id).ToList();
            // AsEnumerable makes the Where run in memory, so all events are read from the store
            // before filtering. With spaces Spaces-1 and Spaces-2, an event in Spaces-2 is kept,
            // while one in Spaces-3 or with a null SpaceId is dropped.
            return transaction.Query<Event>().AsEnumerable().Where(e => e.SpaceId != null && spaceIds.Contains(e.SpaceId.Value)).ToArray();
        }

        public UserRole[] GetUserRoles()
        {
            return Get<UserRole>();
        }

        public User[] GetUsers()
        {
            // Users are keyed by UserId, so the typed-key overload is used.
            return Get<User, Server.MessageContracts.Features.Users.UserId>();
        }

        public virtual Runbook[] GetRunbooks()
        {
            // Runbooks are keyed by RunbookIdentifier, while runbook snapshots and runs below use
            // the plain string overload.
            return Get<Runbook, RunbookIdentifier>();
        }

        public virtual RunbookSnapshot[] GetRunbookSnapshots()
        {
            return Get<RunbookSnapshot>();
        }

        public virtual RunbookRun[] GetRunbookRuns()
        {
            return Get<RunbookRun>();
        }
    }
}
