/*
 * Deletes TenantVariable rows owned by a library variable set that none of the tenant's connected
 * projects includes.
 */
using System.Data.Common;
using DbUp.Engine.Output;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0327RemoveDisconnectedTenantVariablesOwnedByLibraryVariableSets : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            //nothing to do
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The inner query splits the tenant's pipe-separated ProjectIds. The unqualified value
            // in the join is v1.value, because only v1 is in scope there. It then splits each
            // project's IncludedLibraryVariableSetIds and skips empty pieces. A variable survives
            // when its OwnerId equals one of those pieces. For example, an owner A is kept only if
            // some connected project lists A; rows of other owner types are never touched.
            commandExecutor.ExecuteNonQuery($@"
            DELETE FROM [TenantVariable] WHERE [Id] IN (
                SELECT [Id] FROM [TenantVariable]
                    WHERE [OwnerType] = 'LibraryVariableSet'
                    AND [Id] NOT IN (
                        SELECT tv.[Id] FROM [TenantVariable] tv
                        JOIN [Tenant] t ON tv.[TenantId] = t.[Id]
                        CROSS APPLY STRING_SPLIT([ProjectIds], '|') as v1
                        JOIN [Project] p ON p.[Id] = value
                        CROSS APPLY STRING_SPLIT(p.[IncludedLibraryVariableSetIds], '|') as v2
                        WHERE OwnerType = 'LibraryVariableSet'
                        AND v2.value != ''
                        AND tv.[OwnerId] = v2.value
                    )
                )
            ");
        }
    }
}
