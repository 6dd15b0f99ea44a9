/*
 * Rewrites the JSON column of [dbo].[Project] rows so that a nested
 * ProjectTemplateDetails.Identifier.Slug is moved up to ProjectTemplateDetails.Slug. UpgradeSql
 * exits at once when [PlatformHub].[ProjectTemplateVersion] is empty. Otherwise it collects the
 * ids of projects whose JSON text contains ProjectTemplateDetails. For each id,
 * UpgradeDocumentAndSave reads the row, reshapes it with UpgradeDocument and writes it back with a
 * parameterised UPDATE. Export sets are left unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0700UpdateProjectTemplateDetailsInProjectJSON : UpgradeScript
    {
        string TableName = "Project";

        string JsonColumnName => "JSON";

        /// <summary>
        /// Pairs a row's id with its parsed JSON so that both can be read together after the
        /// select.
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

        void UpgradeDocument(JObject json)
        {
            // ProjectTemplateDetails.Identifier.Slug -> ProjectTemplateDetails.Slug, remove Identifier
            if (json["ProjectTemplateDetails"] is JObject existingPTD &&
                existingPTD["Identifier"] is JObject existingIdentifier)
            {
                var slugToken = existingIdentifier["Slug"];
                if (slugToken != null)
                {
                    existingPTD["Slug"] = slugToken;
                }

                // Identifier is removed even when it has no Slug, and an existing
                // ProjectTemplateDetails.Slug is overwritten when Identifier has one. For example,
                // {"ProjectTemplateDetails":{"Identifier":{"Slug":"a"}}} becomes
                // {"ProjectTemplateDetails":{"Slug":"a"}}. A document where either property is not
                // an object passes through unchanged.
                existingPTD.Remove("Identifier");
            }
        }

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// LIKE is a plain text match, so it can also pick rows where the word appears only inside
        /// a value. Those rows keep their shape but are still written back.
        /// </summary>
        string SelectDocumentIds(string tableName) =>
            $"SELECT [Id] FROM [dbo].[{tableName}] WHERE [JSON] LIKE '%ProjectTemplateDetails%'";

        string SelectDocumentById(string tableName) =>
            $"SELECT [Id], [{JsonColumnName}] FROM [dbo].[{tableName}] WHERE [Id] = @id";

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // only upgrade JSON when any project template versions exist
            if (commandExecutor.ExecuteScalar<int>("SELECT COUNT(*) from [PlatformHub].[ProjectTemplateVersion]") == 0)
                return;

            // ToList reads every id before the first update is issued, so no UPDATE runs while the
            // id query is still being streamed.
            commandExecutor.Stream(SelectDocumentIds(TableName),
                record => (string) record["Id"])
            .ToList()
            .ForEach(record => UpgradeDocumentAndSave(record, commandExecutor, TableName));
        }

        void UpgradeDocumentAndSave(string documentId, IDbCommandExecutor commandExecutor, string tableName)
        {
            // The query uses the TableName field while the UPDATE uses the tableName argument.
            // UpgradeSql passes that same field in, so both name [dbo].[Project].
            var result = commandExecutor.Stream(SelectDocumentById(TableName),
                    record => new Record((string) record["Id"], ((string) record[JsonColumnName]).ParseJson()),
                    new Dictionary<string, object>
                    {
                        {"id", documentId}
                    })
                .ToList();

            // First throws InvalidOperationException if no row has this id when it is re-read.
            var document = result.First();

            // UpgradeDocument changes document.JSON in place, so the same object is serialised for
            // the UPDATE below.
            UpgradeDocument(document.JSON);

            // we are going to use straight SQL command, but it has to be parametrized because the JSON string may contain
            // things that would be interpreted as SQL
            var (sql, parameters) = (
                $"UPDATE [dbo].[{tableName}] SET [{JsonColumnName}] = @json WHERE [Id] = @id",
                new Dictionary<string, object>
                {
                    {"json", document.JSON.ToString(Newtonsoft.Json.Formatting.None)},
                    {"id", document.Id}
                });

            commandExecutor.ExecuteNonQuery(sql, parameters);
        }
    }
}
