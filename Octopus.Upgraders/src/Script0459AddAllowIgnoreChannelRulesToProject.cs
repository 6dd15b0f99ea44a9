/*
 * Adds the AllowIgnoreChannelRules flag to projects in both the export set and the database, and
 * uses true/1 as the default in both.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0459AddAllowIgnoreChannelRulesToProject : UpgradeScript
{
    const string ProjectTable = "Project";
    const string AllowIgnoreChannelRulesColumn = "AllowIgnoreChannelRules";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        var projectFiles = exportSet.GetAll(ProjectTable);

        foreach (var file in projectFiles)
        {
            var json = file.ParseJson();

            // Only documents without the property are rewritten; an existing value, including
            // false, is kept.
            if (json[AllowIgnoreChannelRulesColumn] is null)
            {
                json[AllowIgnoreChannelRulesColumn] = true;
                exportSet.SaveExportSetFile(file.DocumentId, json.ToJsonString());
            }
        }
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The DEFAULT(1) constraint fills existing rows, which lets a NOT NULL column be added to
        // a table that already has data.
        commandExecutor.ExecuteNonQuery(
            @"ALTER TABLE [dbo].[Project] ADD AllowIgnoreChannelRules [bit] NOT NULL CONSTRAINT DF_Project_AllowIgnoreChannelRules DEFAULT(1)");
    }
}
