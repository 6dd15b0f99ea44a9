/*
 * Adds a non-null Metadata column to the StepPackage table and then fills it from each package's
 * own zip archive. The ALTER runs first because the SELECT reads the new column. Every row is then
 * loaded into memory. For each row whose Metadata is still empty, ReadZipStream pulls the root
 * metadata.json entry out of the ZipArchive bytes, DeserializeMetadataIntoJObject parses it, and
 * the re-serialized JSON is written back by Id. Export sets are left unchanged.
 */
using System.Data.Common;
using System.IO.Compression;
using DbUp.Engine.Output;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.CoreUtilities.Extensions;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0321AddMetadataColumnToStepPackages : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            //nothing to do
        }

        record StepPackageDocument(string Id, byte[] ZipArchive, string Metadata);


        const string MetadataFilename = "metadata.json";

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
           

            // The default of N'' gives existing rows a value, so the NOT NULL column can be added
            // to a populated table.
            commandExecutor.ExecuteNonQuery(@"alter table [dbo].[StepPackage]
    add Metadata nvarchar(max)  not null CONSTRAINT [DF_StepPackage_Metadata] DEFAULT (N'')
");

            // ToList reads every row before any UPDATE is issued, so no rows are still being
            // streamed while updates run on the same executor.
            var stepPackages = commandExecutor.Stream(SelectSql(),
                    @record => new StepPackageDocument((string)@record["Id"], (byte[])@record["ZipArchive"], (string)@record["Metadata"])).ToList();

            foreach (var d in stepPackages)
            {
                if (d.Metadata.IsNullOrEmpty())
                {
                    // ReadZipStream returns null when the archive has no metadata.json, and such
                    // rows keep the empty default.
                    var jsonObject = DeserializeMetadataIntoJObject(new MemoryStream(d.ZipArchive));
                    if (jsonObject == null) continue;

                    // JObject.ToString writes Newtonsoft's indented form, so the stored text is
                    // re-serialized JSON rather than the archive's original bytes.
                    commandExecutor.ExecuteNonQuery(@$"UPDATE [dbo].[StepPackage] SET Metadata = @metadata WHERE Id = @id", new Dictionary<string, object> { { "id", d.Id }, { "metadata", jsonObject.ToString() } }); 

                }

            }

        }

        string SelectSql()
        {
            return @"
                SELECT [Id], [ZipArchive], [Metadata]
                FROM [dbo].[StepPackage]";
        }

        string? ReadZipStream(Stream zipFile)
        {
            using var archive = new ZipArchive(zipFile, ZipArchiveMode.Read);
            var metadataEntry = archive.GetEntry(MetadataFilename);
            // GetEntry matches the exact entry path, so only a metadata.json at the archive root
            // is found.
            if(metadataEntry == null) return null;
                
            using var stream = metadataEntry.Open();

            using var sr = new StreamReader(stream);
            return sr.ReadToEnd();
        }

        JObject? DeserializeMetadataIntoJObject(Stream packageContent)
        {
            var metaDataJson = ReadZipStream(packageContent);
            if (metaDataJson == null) return null;
            // Parse throws on malformed JSON or on a root that is not an object, and that
            // exception escapes UpgradeSql.
            return JObject.Parse(metaDataJson);
        }


    }
}
