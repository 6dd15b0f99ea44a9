using System.Collections.Generic;
using System.Data;
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0615AddingSpaceAndProjectName : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // nothing to backfill because these values are only required for query performance
        // not for the import/export process
    }

    public override void UpgradeSql(IDbCommandExecutor db, IUpgradeLog log)
    {
        // Both columns are NOT NULL, so the empty-string default is what lets ALTER succeed on a
        // table that already has rows.
        db.ExecuteNonQuery("ALTER TABLE [Executions].[ProcessExecutions] ADD [ProjectName] nvarchar(max) NOT NULL CONSTRAINT DF_ProcessExecutions_ProjectName DEFAULT N'';");
        db.ExecuteNonQuery("ALTER TABLE [Executions].[ProcessExecutions] ADD [SpaceName] nvarchar(max) NOT NULL CONSTRAINT DF_ProcessExecutions_SpaceName DEFAULT N'';");
        
        // Rows whose SpaceId matches no Space keep the empty default.
        db.ExecuteNonQuery("""
            update pe set pe.SpaceName = s.Name 
            from [Executions].[ProcessExecutions] as pe
            inner join dbo.[Space] as s on s.Id = pe.SpaceId
            """);

        // Now only handle the plans that have IsCompleted as 0
        // We cannot do the decompression in SQL because Zstandard is not supported, so we had to retrieve all the data first and
        // related the migration with the actual ProcessExecution Id so we can do the update using that value
        var processExecutionsWithJson =
            GetProcessExecutionsWithJson(db, @"SELECT [Id], [Plan] FROM [Executions].[ProcessExecutions] where IsCompleted = 0");

        // One update per row, because the project id is only known after decompressing the plan in
        // C#.
        foreach (var processExecution in processExecutionsWithJson)
        {
            // A plan without ProjectId gives null, sent as a database NULL; the subquery then finds
            // no project and the column is set to the empty string.
            var projectId = processExecution.Json["ProjectId"]?.ToString();
            
            db.ExecuteNonQuery(
                "update [Executions].[ProcessExecutions] set ProjectName = isnull((select top 1 Name from dbo.Project where id = @ProjectId), N'') where id = @Id",
                commandParameters: new Dictionary<string, object?>
                               {
                                   { "ProjectId", projectId ?? (object)DBNull.Value },
                                   { "Id", processExecution.Id }
                               });
        }
    }

    /// <summary>
    /// Column 0 must be the Id and column 1 the Zstandard-compressed plan bytes; a null plan would
    /// fail the byte array cast.
    /// </summary>
    static List<IdWithJson> GetProcessExecutionsWithJson(IDbCommandExecutor commandExecutor, string query)
    {
        return commandExecutor.Stream(
            query,
            reader =>
            {
                var value = (byte[]) reader.GetValue(1);
                var json = JObject.Parse(ZstdCompressionHelper.DecompressBytes(value));

                return new IdWithJson
                       {
                           Id = reader.GetString(0),
                           Json = json
                       };
            }).ToList();
    }
    
    class IdWithJson
    {
        public string? Id { get; set; }
        public JObject Json { get; set; }
    }
}
