/*
 * Gives every channel the Type Lifecycle, both in the export set's Channel documents and through a
 * new non-null column on the Channel table.
 */
using System;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0529AddTypeToChannelTable : UpgradeScript
    {
        const string Lifecycle = "Lifecycle";

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
            {
                // Each Channel document is parsed, has Type set or overwritten, and is saved again
                // under the same DocumentId.
                foreach (var file in exportSet.GetAll("Channel"))
                {
                    var json = file.ParseJson();
                    json["Type"] = Lifecycle;
                    exportSet.SaveExportSetFile(file.DocumentId, json.ToJsonString());
                }
            }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The default constraint fills existing rows with Lifecycle during the ADD and is then
            // dropped. After that, any insert that omits Type fails the NOT NULL check.
            commandExecutor.ExecuteNonQuery(
                @"
ALTER TABLE dbo.Channel
ADD [Type] nvarchar(50) NOT NULL CONSTRAINT DF_Channel_Type DEFAULT 'Lifecycle'

ALTER TABLE dbo.Channel DROP CONSTRAINT DF_Channel_Type
"); // sets all existing channels to Lifecycle
            // Dropping the constraint would force the API to send the type on channel creation
        }
    }
}
