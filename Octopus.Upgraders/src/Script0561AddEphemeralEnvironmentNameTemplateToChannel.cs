/*
 * Adds a nullable name-template column to Channel and fills it for ephemeral-environment channels.
 * The work runs in two separate calls because SQL Server compiles a batch before running it, so a
 * column added in one batch cannot be referenced in that same batch.
 */
using System;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0561AddEphemeralEnvironmentNameTemplateToChannel : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE Channel ADD EphemeralEnvironmentNameTemplate nvarchar(1000) NULL;
            ");

        // Only EphemeralEnvironment channels with a NULL template get the value, stored as literal
        // text. Other channel types keep NULL, and rerunning this update changes nothing.
        commandExecutor.ExecuteNonQuery(@"
                UPDATE Channel
                SET EphemeralEnvironmentNameTemplate = '#{Octopus.Release.Git.BranchName}'
                WHERE Type = 'EphemeralEnvironment' AND EphemeralEnvironmentNameTemplate IS NULL;
            ");
    }
}
