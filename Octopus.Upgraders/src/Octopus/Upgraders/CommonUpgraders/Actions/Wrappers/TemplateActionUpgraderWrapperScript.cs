/*
 * Applies an action upgrader to template tables, where each stored document is one action rather
 * than a process with steps. It upgrades both export-set files and database rows, and each
 * subclass supplies the concrete table through TableName.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.CommonUpgraders.Actions.Wrappers
{
    internal abstract class TemplateActionUpgraderWrapperScript : UpgradeScript
    {
        private readonly IActionJsonUpgrader actionJsonUpgrader;

        protected abstract string TableName { get; }

        protected TemplateActionUpgraderWrapperScript(IActionJsonUpgrader actionJsonUpgrader)
        {
            this.actionJsonUpgrader = actionJsonUpgrader;
        }

        public override string Name => actionJsonUpgrader.GetType().Name + " - " + TableName;

        void UpgradeDocument(JObject json)
        {
            actionJsonUpgrader.UpgradeAction(json);
        }        
        

        public sealed override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Export-set records are first narrowed by a text search for the action type or filter
            // term, then parsed.
            foreach (var record in exportSet.GetAll(TableName).Where(r => r.ContainsFilterTerm(actionJsonUpgrader.Match(
                s => s.ActionType,
                g => g.FilterTerm))))
            {
                var json = record.ParseJson();

                // For a specific upgrader the document's ActionType must equal it exactly; records
                // that fail this check are neither upgraded nor saved.
                if (actionJsonUpgrader.Match(
                        s => s.ActionType == json["ActionType"].Value<string>(),
                        _ => true))
                {
                    UpgradeDocument(json);
                    exportSet.SaveExportSetFile(record.DocumentId, json.ToJsonString());
                }
            }
        }

        private string SelectSql(string tableName)
        {
            // Specific upgraders filter on the ActionType column by equality, and general ones
            // filter on the JSON text with LIKE. An empty general term gives no WHERE, so every
            // row is read. Single quotes are doubled, so a term such as it's becomes N'%it''s%',
            // and a null ActionType becomes N''.
            var filterClause = actionJsonUpgrader.Match(
                specificAction => $"\r\nWHERE [ActionType] = N'{specificAction.ActionType?.Replace("'", "''")}'",
                generalAction => string.IsNullOrEmpty(generalAction.FilterTerm) ? "" : $"\r\nWHERE [JSON] LIKE N'%{generalAction.FilterTerm.Replace("'", "''")}%'");

            return $@"SELECT [Id], [JSON] FROM [dbo].[{tableName}]{filterClause}";
        }

        public sealed override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // ToList reads every row before any UPDATE is issued, so writes never interleave with
            // the streaming read.
            var records = commandExecutor.Stream(SelectSql(TableName), record => new Record((string) record["Id"], ((string) @record["JSON"]).ParseJson())).ToList();
            
            records.ForEach(@record => UpgradeDocumentAndSave(@record, commandExecutor, TableName));

            void UpgradeDocumentAndSave(Record @record, IDbCommandExecutor commandExecutor, string tableName)
            {
                UpgradeDocument(@record.JSON);

                // The database copy is written as compact JSON, whereas the export set gets
                // indented text.
                var (sql, parameters) = BuildUpdateSql(@record.Id, @record.JSON.ToString(Formatting.None));
                commandExecutor.ExecuteNonQuery(sql, parameters);

                (string sql, System.Collections.Generic.IDictionary<string, object>) BuildUpdateSql(string id, string json)
                {
                    var sql = $@"UPDATE [dbo].[{tableName}] SET [JSON] = @json WHERE [Id] = @id";
                    var parameters = new System.Collections.Generic.Dictionary<string, object>
                    {
                        {"json", json},
                        {"id", id}
                    };

                    return (sql, parameters);
                }
            }
        }
        
        /// <summary>
        /// Pairs a row's Id with its parsed JSON, which is changed in place before being written
        /// back.
        /// </summary>
        private class Record
        {
            public Record(string id, JObject json)
            {
                Id = id;
                JSON = json;
            }

            public string Id { get; }
            public JObject JSON { get; }
        }
    }
}
