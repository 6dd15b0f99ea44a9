using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0560RemoveOrphanedTenantVariables : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Deletes library-set tenant variables whose template Id no longer appears in any set's
        // Templates JSON array. If a NULL Id comes out of OPENJSON, the NOT IN will match no rows.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM dbo.TenantVariable
WHERE OwnerType = 'LibraryVariableSet'
AND VariableTemplateId NOT IN (SELECT TemplateData.Id
FROM dbo.LibraryVariableSet lvs
    CROSS APPLY OPENJSON(lvs.JSON, N'$.Templates') WITH (
    Id VARCHAR(200) N'$.Id'
) AS TemplateData)");

        // Applies the same orphan removal to project-owned tenant variables, checked against each
        // project's Templates array.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM dbo.TenantVariable
WHERE OwnerType = 'Project'
AND VariableTemplateId NOT IN (SELECT TemplateData.Id
FROM dbo.Project p
    CROSS APPLY OPENJSON(p.JSON, N'$.Templates') WITH (
    Id VARCHAR(200) N'$.Id'
) AS TemplateData)");
    }
}
