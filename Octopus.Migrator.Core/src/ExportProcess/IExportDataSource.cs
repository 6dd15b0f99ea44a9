/*
 * Supplies the exporter with documents read from a source instance, with one getter for each kind
 * of document. Most getters return an array for their kind. The license and SMTP configuration are
 * returned as single objects. Tenant variables are read for one tenant at a time, and events are
 * limited to the spaces passed in.
 */
using System.Collections.Generic;
using System.Data.Common;
using Octopus.Core.Model;
using Octopus.Core.Model.Accounts;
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
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Smtp;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Model.Subscriptions;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Model.Users;
using Octopus.Core.Model.Variables;
using Octopus.Core.Model.WorkerPools;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Migrator.Core.ExportProcess
{
    public interface IExportDataSource
    {
        Project[] GetProjects();
        ProjectGroup[] GetProjectGroups();
        Lifecycle[] GetLifecycles();
        StaticDeploymentEnvironment[] GetEnvironments();
        WorkerPool[] GetWorkerPools();
        Tenant[] GetTenants();
        LibraryVariableSet[] GetLibraryVariableSets();
        Feed[] GetFeeds();
        Proxy[] GetProxies();
        CommunityActionTemplate[] GetCommunityActionTemplates();
        ActionTemplate[] GetActionTemplates();
        DeploymentTarget[] GetMachines();
        Worker[] GetWorkers();
        MachinePolicy[] GetMachinePolicies();
        Subscription[] GetSubscriptions();
        SpaceAccount[] GetSpaceAccounts();
        Release[] GetReleases();
        Deployment[] GetDeployments();
        /// <summary>
        /// Called once per tenant, since it takes a single tenant id, so a full export needs the
        /// tenant ids first.
        /// </summary>
        TenantVariable[] GetTenantVariables(TenantId tenantId);
        ServerTask[] GetServerTasks();
        /// <summary>
        /// Returns only events belonging to the given spaces, so the set of spaces must be known
        /// before calling.
        /// </summary>
        Event[] GetEventsInSpaces(IEnumerable<Space> spaces);
        ScopedUserRole[] GetScopedUserRoles();
        Space[] GetSpaces();
        Team[] GetTeams();
        User[] GetUsers();
        CertificateConfiguration[] GetCertificateConfiguration();
        UserRole[] GetUserRoles();
        ApiKey[] GetApiKeys();
        /// <summary>
        /// Returns a single license object rather than an array.
        /// </summary>
        License GetLicense();
        /// <summary>
        /// Returns a single SMTP configuration object rather than an array.
        /// </summary>
        SmtpConfiguration GetSmtpConfiguration();
        Certificate[] GetCertificates();
        ActionTemplateVersion[] GetActionTemplateVersions();
        Runbook[] GetRunbooks();
        RunbookSnapshot[] GetRunbookSnapshots();
        RunbookRun[] GetRunbookRuns();
    }
}
