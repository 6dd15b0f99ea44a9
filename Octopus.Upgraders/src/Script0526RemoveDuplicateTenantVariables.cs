/*
 * Deletes duplicate unscoped tenant variables so that one row remains per tenant and variable
 * template. Rows are streamed with their JSON, grouped by that pair, and in each group of more
 * than one row every row but the last by LastModified is deleted by Id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0526RemoveDuplicateTenantVariables : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// Holds one streamed row, with LastModified read from the row's JSON document.
        /// </summary>
        private class TenantVariableRecord
        {
            public readonly DateTime? LastModified;
            public readonly string Id;
            public readonly string TenantId;
            public readonly string VariableTemplateId;

            public TenantVariableRecord(string Id, string TenantId, string VariableTemplateId, JObject JSON)
            {
                this.Id = Id;
                this.TenantId = TenantId;
                this.VariableTemplateId = VariableTemplateId;
                // LastModified is null when the JSON has no LastModified property.
                LastModified = JSON["LastModified"]?.Value<DateTime>();
            }
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Null LastModified values sort first, and OrderBy is stable. For a group dated t1 <
            // t2 < t3, SkipLast(1) yields t1 and t2 for deletion and keeps t3.
            var duplicatedTenantVariables = commandExecutor.Stream<TenantVariableRecord>("select Id, VariableTemplateId, TenantId, JSON from [dbo].[TenantVariable] where IsScoped = 0", r =>
                    new TenantVariableRecord((string)r["Id"], (string)r["TenantId"], (string)r["VariableTemplateId"], JObject.Parse((string)r["JSON"])))
                .GroupBy(tv => (tv.TenantId, tv.VariableTemplateId))
                .Where(g => g.Count() > 1)
                .SelectMany(g => g.OrderBy(tv => tv.LastModified).SkipLast(1));

            // GroupBy reads the whole stream before it yields the first group, so every row is
            // read before any delete runs.
            foreach (var tenantVariable in duplicatedTenantVariables)
            {
                var sql = "delete from [dbo].[TenantVariable] where Id = @id";
                commandExecutor.ExecuteNonQuery(sql, new Dictionary<string, object> { { "id", tenantVariable.Id } });
            }
        }
    }
}
