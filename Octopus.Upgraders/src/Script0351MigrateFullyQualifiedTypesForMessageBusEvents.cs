/*
 * Walks a fixed list of old and new type name pairs and issues one UPDATE against MessageBusEvent
 * for each. Rows are chosen by the type recorded inside the JSON payload, not by the PayloadType
 * column, so a row is still caught when that column holds something else. Export sets are left as
 * they are; only the SQL path does any work. No target name in the list is also a source name, so
 * a row renamed by one pair never matches a later pair. For the same reason, the order of the
 * pairs does not change the result.
 */
using System.Collections.Generic;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Rewrites stored message bus events whose payload type names have changed namespace.
/// </summary>
public class Script0351MigrateFullyQualifiedTypesForMessageBusEvents : UpgradeScript
{
    /// <summary>
    /// Each pair maps an old type name to its new one. Both names are matched and written with the
    /// ", Octopus.Core" assembly suffix appended. One DeploymentProcessStepDeletedEvent entry is
    /// listed twice; the second pass finds no rows left to match, so it has no effect.
    /// </summary>
    private static readonly List<(string fromType, string toType)> TypesToBeMigrated = new()
    {
        ("Octopus.Core.EventRetention.Events.ArchivedEventFileAccessedEvent", "Octopus.Core.EventRetention.MessageContracts.Events.ArchivedEventFileAccessedEvent"),
        ("Octopus.Core.Features.ApiKeys.UserApiKeyDeletedEvent", "Octopus.Core.Features.ApiKeys.MessageContracts.UserApiKeyDeletedEvent"),
        ("Octopus.Core.Features.Users.UserCreatedEvent", "Octopus.Core.Features.Users.MessageContracts.UserCreatedEvent"),
        ("Octopus.Core.Features.Users.UserIdentityChangedEvent", "Octopus.Core.Features.Users.MessageContracts.UserIdentityChangedEvent"),
        ("Octopus.Core.Features.Users.UserLoginFailedEvent", "Octopus.Core.Features.Users.MessageContracts.UserLoginFailedEvent"),
        ("Octopus.Core.Features.Users.UserLoginSucceededEvent", "Octopus.Core.Features.Users.MessageContracts.UserLoginSucceededEvent"),
        ("Octopus.Core.Features.Users.UserModifiedEvent", "Octopus.Core.Features.Users.MessageContracts.UserModifiedEvent"),
        ("Octopus.Core.Features.UserRoles.UserRoleCreatedEvent", "Octopus.Core.Features.UserRoles.MessageContracts.UserRoleCreatedEvent"),
        ("Octopus.Core.Features.ScopedUserRoles.ScopedUserRoleCreatedEvent", "Octopus.Core.Features.ScopedUserRoles.MessageContracts.ScopedUserRoleCreatedEvent"),
        ("Octopus.Core.Features.ScopedUserRoles.ScopedUserRoleModifiedEvent", "Octopus.Core.Features.ScopedUserRoles.MessageContracts.ScopedUserRoleModifiedEvent"),
        ("Octopus.Core.Features.Maintenance.MaintenanceModeChangedEvent", "Octopus.Core.Features.Maintenance.MessageContracts.MaintenanceModeChangedEvent"),
        ("Octopus.Core.Features.Releases.DeleteReleaseByIdEvent", "Octopus.Core.Features.Releases.MessageContracts.DeleteReleaseByIdEvent"),
        ("Octopus.Core.Model.Projects.Updaters.DeploymentProcessChangedEvent", "Octopus.Core.Features.Projects.Updaters.MessageContracts.DeploymentProcessChangedEvent"),
        ("Octopus.Core.Model.Projects.Updaters.DeploymentProcessChangedV2Event", "Octopus.Core.Features.Projects.Updaters.MessageContracts.DeploymentProcessChangedV2Event"),
        ("Octopus.Core.Model.Projects.Updaters.DeploymentProcessStepActionNameChangedV2Event", "Octopus.Core.Features.Projects.Updaters.MessageContracts.DeploymentProcessStepActionNameChangedV2Event"),
        ("Octopus.Core.Model.Projects.Updaters.DeploymentProcessStepActionPackagesChangedEvent", "Octopus.Core.Features.Projects.Updaters.MessageContracts.DeploymentProcessStepActionPackagesChangedEvent"),
        ("Octopus.Core.Model.Projects.Updaters.DeploymentProcessStepActionPackagesChangedV2Event", "Octopus.Core.Features.Projects.Updaters.MessageContracts.DeploymentProcessStepActionPackagesChangedV2Event"),
        ("Octopus.Core.Model.Projects.Updaters.DeploymentProcessStepDeletedEvent", "Octopus.Core.Features.Projects.Updaters.MessageContracts.DeploymentProcessStepDeletedEvent"),
        ("Octopus.Core.Model.Projects.Updaters.DeploymentProcessStepDeletedEvent", "Octopus.Core.Features.Projects.Updaters.MessageContracts.DeploymentProcessStepDeletedEvent"),
        ("Octopus.Core.Model.Projects.Updaters.DeploymentProcessStepDeletedV2Event", "Octopus.Core.Features.Projects.Updaters.MessageContracts.DeploymentProcessStepDeletedV2Event"),
        ("Octopus.Core.Model.Projects.Updaters.DeploymentProcessStepActionNameChangedEvent", "Octopus.Core.Features.Projects.Updaters.MessageContracts.DeploymentProcessStepActionNameChangedEvent"),
        ("Octopus.Core.Model.ServerTasks.ServerTaskCancelledEvent", "Octopus.Core.Features.ServerTasks.MessageContracts.ServerTaskCancelledEvent"),
        ("Octopus.Core.Model.ServerTasks.ServerTaskCancellingEvent", "Octopus.Core.Features.ServerTasks.MessageContracts.ServerTaskCancellingEvent"),
        ("Octopus.Core.Model.ServerTasks.ServerTaskFailedEvent", "Octopus.Core.Features.ServerTasks.MessageContracts.ServerTaskFailedEvent"),
        ("Octopus.Core.Orchestration.ServerTasks.Events.ServerTaskQueueEvent", "Octopus.Core.Features.ServerTasks.MessageContracts.ServerTaskQueueEvent"),
        ("Octopus.Core.Model.ServerTasks.ServerTaskQueuedEvent", "Octopus.Core.Features.ServerTasks.MessageContracts.ServerTaskQueuedEvent"),
        ("Octopus.Core.Model.ServerTasks.ServerTaskRequeuedEvent", "Octopus.Core.Features.ServerTasks.MessageContracts.ServerTaskRequeuedEvent"),
        ("Octopus.Core.Model.ServerTasks.ServerTaskStartedEvent", "Octopus.Core.Features.ServerTasks.MessageContracts.ServerTaskStartedEvent"),
        ("Octopus.Core.Model.ServerTasks.ServerTaskSucceededEvent", "Octopus.Core.Features.ServerTasks.MessageContracts.ServerTaskSucceededEvent"),
        ("Octopus.Core.Model.ServerTasks.ServerTaskTimedOutEvent", "Octopus.Core.Features.ServerTasks.MessageContracts.ServerTaskTimedOutEvent"),
        ("Octopus.Core.Model.ServerTasks.TaskMarkedAsNewStateStateEvent", "Octopus.Core.Features.ServerTasks.MessageContracts.TaskMarkedAsNewStateStateEvent"),
        ("Octopus.Core.Model.Machines.MachineCreatedEvent", "Octopus.Core.Features.Machines.DeploymentTargets.MessageContracts.MachineCreatedEvent"),
        ("Octopus.Core.Model.Machines.MachineCreatedEventV2", "Octopus.Core.Features.Machines.DeploymentTargets.MessageContracts.MachineCreatedEventV2"),
        ("Octopus.Core.Model.Events.RunbookRunEvent", "Octopus.Core.Features.Runbooks.MessageContracts.RunbookRunEvent"),
        ("Octopus.Core.Features.Projects.Rules.WhenAGitRepositoryIsCorrupted.GitCacheIsCorruptedEvent", "Octopus.Core.Features.Projects.Rules.WhenAGitRepositoryIsCorrupted.MessageContracts.GitCacheIsCorruptedEvent"),
        ("Octopus.Core.Resources.Projects.Events.CommitPushedEvent", "Octopus.Core.Features.Projects.MessageContracts.CommitPushedEvent"),
        ("Octopus.Core.Resources.Projects.Events.ProjectConvertedToVersionControlledEvent", "Octopus.Core.Features.Projects.MessageContracts.ProjectConvertedToVersionControlledEvent"),
        ("Octopus.Core.Resources.Projects.Events.ProjectCreatedEvent", "Octopus.Core.Features.Projects.MessageContracts.ProjectCreatedEvent"),
        ("Octopus.Core.Resources.Projects.Events.ProjectGitRepositoryModifiedEvent", "Octopus.Core.Features.Projects.MessageContracts.ProjectGitRepositoryModifiedEvent"),
        ("Octopus.Core.Resources.Projects.Events.ProjectModifiedEvent", "Octopus.Core.Features.Projects.MessageContracts.ProjectModifiedEvent"),
        ("Octopus.Core.Features.GitCredentials.GitCredentialModifiedEvent", "Octopus.Core.Features.GitCredentials.MessageContracts.GitCredentialModifiedEvent"),
        ("Octopus.Core.DomainEvents.Events.AutoDeployEvent","Octopus.Core.DomainEvents.MessageContracts.Events.AutoDeployEvent")
    };
    
    /// <summary>
    /// Export sets pass through unchanged, so only rows already in the database get the new type
    /// names.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// One UPDATE per pair. Each sets both the JSON "$type" and the PayloadType column, so the two
    /// stay in agreement. Rows whose type matches no pair are left untouched. Type names are
    /// spliced straight into the SQL, so they must not contain quotes.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Each pair runs as its own statement, in list order. Once a pass has run, no row still
        // carries that pair's old name, so running the whole script again matches nothing and
        // changes nothing.
        foreach (var (fromType, toType) in TypesToBeMigrated)
        {
            // The verbatim string turns each doubled quote into a single one, giving the path
            // '$.Payload."$type"'. The key is quoted because a JSON path cannot name a key that
            // starts with a dollar sign without quotes. Rows with no "$type" under Payload give
            // NULL from JSON_VALUE and are skipped. The JSON value keeps the ", Octopus.Core"
            // suffix, but PayLoadType gets the bare name. Example: a payload typed
            // "Octopus.Core.Features.Users.UserCreatedEvent, Octopus.Core" ends with JSON "$type"
            // set to "Octopus.Core.Features.Users.MessageContracts.UserCreatedEvent, Octopus.Core"
            // and PayLoadType set to
            // "Octopus.Core.Features.Users.MessageContracts.UserCreatedEvent". The match is exact
            // string equality, so a payload written with different spacing before the assembly
            // name is not matched.
            commandExecutor.ExecuteNonQuery(
                $@"
                    UPDATE MESSAGEBUSEVENT
                    SET JSON = JSON_MODIFY(JSON, '$.Payload.""$type""', '{toType}, Octopus.Core'),
                    PayLoadType = '{toType}'
                    WHERE JSON_VALUE(JSON, '$.Payload.""$type""') = '{fromType}, Octopus.Core'
                ");
        }
    }
}
