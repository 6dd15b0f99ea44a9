/*
 * Moves tenant variable environment scoping out of the tenant variable itself and into separate
 * scope entries, for both export sets and the SQL database. The export-set path parses each
 * TenantVariable document, swaps its single EnvironmentId for a VariableScopes array, and saves it
 * back. The SQL path creates the TenantVariableScope table, reads every TenantVariable row, and
 * inserts one scope row per id in its JSON EnvironmentIds column. Only then does it drop that
 * column, so the order of steps in UpgradeSql must be kept.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0487AddTenantVariableScopeTable : UpgradeScript
{
    /*
     * Handles the exportset parsing pulling out existing "EnvironmentId" data and converts it to the new data structure.
     */
    public sealed override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        foreach (var document in exportSet.GetAll("TenantVariable"))
        {
            var json = document.ParseJson();
            // The id is read here because UpgradeDocument removes the EnvironmentId property from
            // the same object.
            UpgradeDocument(json, json["EnvironmentId"]?.ToString());
            exportSet.SaveExportSetFile(document.DocumentId, json.ToJsonString());
        }
    }
    
    protected static void UpgradeDocument(JObject json, string? environmentId)
    {
        
        // A missing, empty or whitespace id gives an empty array. Otherwise the array holds one
        // scope that copies the variable's identifying fields; for example, EnvironmentId
        // "Environments-1" gives one scope whose EnvironmentId is "Environments-1".
        var variableScopes = string.IsNullOrWhiteSpace(environmentId) 
            ? new JArray() 
            : new JArray(
                new JObject
                {
                    { "TenantVariableId", json["Id"]?.Value<string>() },
                    { "TenantId", json["TenantId"]?.Value<string>() },
                    { "OwnerId", json["OwnerId"]?.Value<string>() },
                    { "VariableTemplateId", json["VariableTemplateId"]?.Value<string>() },
                    { "EnvironmentId", environmentId },
                });
        
        // Removal comes after the scope is built, since the scope copies fields from this same
        // object.
        json.Remove("EnvironmentId");
        json["VariableScopes"] = variableScopes;
    }
    
    /*
     * Handles migrating "TenantVariable.EnvironmentIds" into a new table called "TenantVariableScope"
     */
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // The primary key leaves out TenantVariableId. The cascade on the foreign key deletes
        // scope rows when their tenant variable is deleted.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[TenantVariableScope] (
    [TenantVariableId]      NVARCHAR (50)      NOT NULL,
    [TenantId]              NVARCHAR (50)      NOT NULL,
    [OwnerId]               NVARCHAR (50)      NOT NULL,
    [VariableTemplateId]    NVARCHAR (50)      NOT NULL,
    [EnvironmentId]         NVARCHAR (50)      NOT NULL
    CONSTRAINT PK_TenantVariableEnvironments PRIMARY KEY CLUSTERED ([TenantId], [OwnerId], [VariableTemplateId], [EnvironmentId]),
    CONSTRAINT [FK_TenantVariableEnvironment_TenantVariableId] FOREIGN KEY ([TenantVariableId]) REFERENCES [dbo].[TenantVariable] ([Id]) ON DELETE CASCADE
)
");

        // ToList reads every row before any INSERT is issued on the same executor.
        commandExecutor
            .Stream($"SELECT [Id], [TenantId], [OwnerId], [VariableTemplateId], [EnvironmentIds] FROM [dbo].[TenantVariable]",
                record => new TenantVariableRecord(
                    record.GetString(0), //Id
                    record.GetString(1), //TenantId
                    record.GetString(2), //OwnerId
                    record.GetString(3), //VariableTemplateId
                    ReadEnvironmentIds(record.GetString(4))))
            .ToList()
            .ForEach(tenantVariable =>
            {
                if (tenantVariable.EnvironmentIds.Length < 1)
                    return;
                
                // Issues one INSERT per environment id. For example,
                // ["Environments-1","Environments-2"] gives two rows that differ only in
                // EnvironmentId.
                foreach (var environmentId in tenantVariable.EnvironmentIds)
                    commandExecutor.ExecuteNonQuery(
                        "INSERT INTO [dbo].[TenantVariableScope] ([TenantVariableId], [TenantId], [OwnerId], [VariableTemplateId], [EnvironmentId] ) VALUES (@TenantVariableId, @TenantId, @OwnerId, @VariableTemplateId, @EnvironmentId)",
                        new Dictionary<string, object>
                        {
                            { "TenantVariableId", tenantVariable.Id },
                            { "TenantId", tenantVariable.TenantId },
                            { "OwnerId", tenantVariable.OwnerId },
                            { "VariableTemplateId", tenantVariable.VariableTemplateId },
                            { "EnvironmentId", environmentId }
                        });
            });

        // SQL Server will not drop a column while a default constraint is bound to it, so the
        // constraint is dropped first.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[TenantVariable] DROP CONSTRAINT [DF_TenantVariable_EnvironmentIds]");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[TenantVariable] DROP COLUMN [EnvironmentIds]");
    }

    /// <summary>
    /// Parses the EnvironmentIds column text as a JSON array of strings.
    /// </summary>
    private string[] ReadEnvironmentIds(string environmentIds)
    {
        return JsonConvert.DeserializeObject<string[]>(environmentIds);
    }

    /// <summary>
    /// Holds one TenantVariable row, with its environment ids already parsed.
    /// </summary>
    private record TenantVariableRecord(string Id, string TenantId, string OwnerId, string VariableTemplateId, string[] EnvironmentIds);
}
