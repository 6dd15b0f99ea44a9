/*
 * Base for upgrade scripts that rewrite one JSON column of one table, for both export-set files
 * and database rows. Subclasses supply the table, a text filter and the in-place document change,
 * and this class does the selecting, parsing and saving.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Serilog;

namespace Octopus.Upgraders.CommonUpgraders
{
    internal abstract class SimpleJsonColumnUpgraderScript : UpgradeScript
    {
        protected abstract string TableName { get; }
        protected abstract string FilterTerm { get; }

        protected abstract void UpgradeDocument(JObject json, string documentId);

        /// <summary>
        /// Column that holds the document; subclasses may override it, and both the SELECT and the
        /// UPDATE use it.
        /// </summary>
        protected virtual string JsonColumnName => "JSON";

        public sealed override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Every matched record is saved back, even if UpgradeDocument changed nothing; dates
            // stay as text because ParseJson turns off date parsing.
            foreach (var record in exportSet.GetAll(TableName).Where(r => r.ContainsFilterTerm(FilterTerm)))
            {
                var json = record.ParseJson();
                UpgradeDocument(json, record.DocumentId);
                exportSet.SaveExportSetFile(record.DocumentId, json.ToJsonString());
            }
        }

        protected virtual string SelectSql(string tableName)
        {
            // An empty or null filter drops the WHERE and selects the whole table; single quotes
            // are doubled, so the term it's becomes LIKE N'%it''s%'.
            var filterClause = string.IsNullOrEmpty(FilterTerm) ? "" : $"\r\nWHERE [{JsonColumnName}] LIKE N'%{FilterTerm.Replace("'", "''")}%'";
            return $@"SELECT [Id], [{JsonColumnName}] FROM [dbo].[{tableName}]{filterClause}";
        }

        public sealed override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Every row is read into memory before any update runs, so UPDATEs never overlap the
            // open read.
            var records =
                commandExecutor.Stream(SelectSql(TableName), record => new Record((string) record["Id"], ((string) record[JsonColumnName]).ParseJson())).ToList();
            
            records.ForEach(record => UpgradeDocumentAndSave(record, commandExecutor, TableName));
            
            void UpgradeDocumentAndSave(Record record, IDbCommandExecutor commandExecutor, string tableName)
            {
                UpgradeDocument(record.JSON, record.Id);
                // The row is rewritten by Id whether or not the document changed, in compact form,
                // with the JSON and the Id passed as parameters.
                var (sql, parameters) = BuildUpdateSql(record.Id, record.JSON.ToString(Formatting.None));
                commandExecutor.ExecuteNonQuery(sql, parameters);

                (string, IDictionary<string, object>) BuildUpdateSql(string id, string json)
                {
                    var sql = $@"UPDATE [dbo].[{tableName}] SET [{JsonColumnName}] = @json WHERE [Id] = @id";
                    var parameters = new Dictionary<string, object>
                    {
                        {"json", json},
                        {"id", id}
                    };

                    return (sql, parameters);
                }
            }
        }
        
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
