/*
 * Gives each Octopus.DeployRelease action in runbook processes a package reference that points at
 * the referenced project through the space's OctopusProject feed. Only the SQL path does any work:
 * it loads candidate RunbookProcess rows, looks up the feed for each row's space, rewrites the
 * actions in the parsed JSON and writes the whole document back by Id. Export sets pass through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0272PolyfillDeployReleasePackageDataOnRunbooks : UpgradeScript
    {
        protected string TableName => "RunbookProcess";
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // ToList reads every matching row before the first per-row query or UPDATE is issued
            // on the executor.
            var documents = commandExecutor.Stream(this.SelectSql(TableName), (record) => new Record(
                    (string)record["Id"],
                    (string)record["SpaceId"],
                    JObject.Parse((string)record["JSON"])))
                .ToList();

            documents.ForEach(record => UpgradeDocumentAndSave(record, commandExecutor, TableName));
        }

        string SelectSql(string tableName)
        {
            // The LIKE filter is only a coarse text match. UpgradeAction still checks each
            // action's type exactly, so a row matched by text alone is saved back with its actions
            // unchanged.
            return @$"SELECT [Id], [SpaceId], [JSON] FROM [dbo].[{tableName}]
WHERE [JSON] LIKE N'%Octopus.DeployRelease%'";
        }

        void UpgradeDocumentAndSave(Record record, IDbCommandExecutor commandExecutor, string tableName)
        {
            // The feed is looked up again for every row, even for rows in the same space.
            var releasesFeedId = GetReleasesFeedIdForSpace(record.SpaceId, commandExecutor);

            UpgradeDocument(record.JSON, releasesFeedId);
            // UpgradeDocument changed the JSON object in place, so serializing record.JSON here
            // captures the added packages.
            var (updateSql, @params) = SaveSql(record.Id, record.JSON.ToString(Formatting.None));
            commandExecutor.ExecuteNonQuery(updateSql, @params);

            (string, IDictionary<string, object>) SaveSql(string id, string json)
            {
                return ($"UPDATE [dbo].[{tableName}] SET [JSON] = @json WHERE [Id] = @id", new Dictionary<string, object>
                {
                    {"json", json},
                    {"id", id}
                });
            }
        }

        public string GetReleasesFeedIdForSpace(string spaceId, IDbCommandExecutor commandExecutor)
        {
            var releasesFeedId = commandExecutor.ExecuteScalar<string>(@"SELECT [Id] FROM [dbo].[Feed] WHERE [SpaceId] = @spaceId AND [FeedType] = N'OctopusProject'",
                new Dictionary<string, object>
                {
                    {"spaceId", spaceId}
                });
            // A space with no OctopusProject feed stops the upgrade with an exception that names
            // the space.
            if (releasesFeedId is null)
                throw new Exception($"You must have one OctopusProject Feed per space {spaceId}");

            return releasesFeedId;
        }

        protected void UpgradeDocument(JObject json, string feedId)
        {
            foreach (var step in ((JArray?)json["Steps"]).Cast<JObject>().ToList())
            {
                foreach (var action in ((JArray?)step["Actions"]).Cast<JObject>().ToList())
                {
                    UpgradeAction(action, feedId);
                }    
            }
        }

        public void UpgradeAction(JObject action, string feedId)
        {
            // For a matching action, any existing Packages value is replaced with a one-element
            // array; other action types are left untouched.
            if ((string?)action["ActionType"] == "Octopus.DeployRelease")
            {
                var packages = new JArray();
                var package = new JObject
                {
                    new JProperty("PackageId", (string?)action["Properties"]!["Octopus.Action.DeployRelease.ProjectId"]),
                    new JProperty("Id", Guid.NewGuid()),
                    new JProperty("Name", ""),
                    new JProperty("FeedId", feedId),
                    new JProperty("AcquisitionLocation", "NotAcquired"),
                    new JProperty("Properties", new JObject())
                };
                packages.Add(package);
                action["Packages"] = packages;
            }
        }

        private class Record
        {
            public Record(string id, string spaceId, JObject json)
            {
                Id = id;
                SpaceId = spaceId;
                JSON = json;
            }

            public string Id { get; }
            public string SpaceId { get; }
            public JObject JSON { get; }
        }

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
    }
}
