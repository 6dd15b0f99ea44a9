/*
 * Repairs Certificate documents whose ReplacedBy points at an id that no certificate has, both in
 * export sets and in SQL. For each such ReplacedBy value only the most recently archived
 * certificate is chosen. Its Id loses a trailing "-r-" plus five alphanumerics, and its ReplacedBy
 * is set to null. The export-set path does the selection in LINQ over parsed JSON. The SQL path
 * selects candidates with a windowed query, then updates each row's Id and JSON in place, matched
 * by its original id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Extensions;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0285FixInvalidReleasedByCertificates : UpgradeScript
{
    private const string TableName = "Certificate";
    private const string Id = "Id";
    private const string ReplacedBy = "ReplacedBy";
    /// <summary>
    /// Anchored with $, so only a suffix at the very end is removed; an id without it passes
    /// through Regex.Replace unchanged.
    /// </summary>
    private const string ExtraIdPart = "-r-[a-zA-Z0-9]{5}$"; // i.e. -r-123AB

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        var json = exportSet.GetAll(TableName)
            .ToList()
            .Select(c => new KeyValuePair<string, JObject>(
                c.DocumentId, c
                    .ParseJson()))
            .ToList();
        // Every certificate id in the set, used to tell dangling ReplacedBy references from ones
        // that resolve.
        var ids = (from record in json
                select record.Value[Id].Value<string>())
            .ToHashSet();

        // Records with no ReplacedBy, or one that matches an existing id, are dropped. Each
        // remaining group keeps only its record with the latest Archived date, e.g. two
        // certificates both replaced by the same missing id yield just the later-archived one.
        var groups =
            from record in json
            let replacedBy = record.Value[ReplacedBy]
            let replacedById = replacedBy?.Value<string>()
            where replacedById != null && !ids.Contains(replacedById)
            group record by replacedBy
            into g
            select g.OrderByDescending(r => r.Value["Archived"].Value<DateTime>()).First();

        // The chosen record is edited in place and written back under its original document id,
        // even though the Id inside the JSON changes.
        foreach (var (documentId, record) in groups)
        {
            ((JObject)record)[Id] = Regex.Replace(record[Id]!.Value<string>()!, ExtraIdPart, string.Empty);
            ((JObject)record)[ReplacedBy] = null;

            exportSet.SaveExportSetFile(documentId, record.ToJsonString());
        }
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // ToList reads every candidate before the first UPDATE runs, so the updates do not change
        // rows the stream is still returning.
        var records = commandExecutor.Stream(SelectSql(),
                record => new Record(
                    (string)record[Id],
                    ((string)record["JSON"]).ParseJson())).ToList();

        records.ForEach(record => UpgradeDocumentAndSave(record, commandExecutor, TableName));
    }

    /// <summary>
    /// Only ids containing "-r-" are candidates. ROW_NUMBER gives 1 to the latest-archived row in
    /// each ReplacedBy partition. The left join with r.Id null keeps only ReplacedBy values that
    /// match no certificate, and null ReplacedBy values are excluded.
    /// </summary>
    private string SelectSql()
    {
        // this sql selects certs which have troubled replaced by ids. 
        // e.g. certs which are replaced by ids that do not exist
        // We should only take the last cert updated as the one which was attempted to have replacedBy replaced
        return $@"
                ;with certs as
                (
	                select c.Id as CertsId, JSON_VALUE(c.[JSON], '$.ReplacedBy') as ReplacedBy, c.Archived as CertsArchived, c.[JSON] as CertsJson
	                from [{TableName}] c
                    where c.Id like '%-r-%'
                ), ordered_certs as
                (
                    select *, ROW_NUMBER() OVER (PARTITION BY ReplacedBy order by CertsArchived Desc) as CertOrder
                    from certs
                )
                select c.CertsId as Id, c.ReplacedBy, c.CertsJson as [JSON], c.CertOrder
                from ordered_certs c
                left join [{TableName}] r on r.Id = c.ReplacedBy
                where c.ReplacedBy is not null and r.Id is null and c.CertOrder = 1";
    }

    /// <summary>
    /// The WHERE clause must use the original id because the same statement rewrites the row's Id,
    /// e.g. "cert-7-r-AB12C" becomes "cert-7".
    /// </summary>
    private void UpgradeDocumentAndSave(Record record, IDbCommandExecutor commandExecutor, string tableName)
    {
        var originalId = record.Id;

        record.Id = Regex.Replace(originalId, ExtraIdPart, string.Empty);

        record.JSON[ReplacedBy] = null;

        var (updateLists3, updateParameters3) = GetInsertOrUpdateSql(originalId, record.Id, record.JSON.ToString(Newtonsoft.Json.Formatting.None));
        commandExecutor.ExecuteNonQuery(updateLists3, updateParameters3);

        (string, IDictionary<string, object>) GetInsertOrUpdateSql(string previousId, string newId, string documentJson)
        {
            return ($"UPDATE [dbo].[{tableName}] SET [JSON] = @json, [{Id}] = @newId WHERE [{Id}] = @originalId",
                new Dictionary<string, object>
                {
                    { "json", documentJson },
                    { "originalId", previousId },
                    { "newId", newId }
                });
        }
    }

    /// <summary>
    /// Id is settable so UpgradeDocumentAndSave can swap in the stripped id; JSON is a reference
    /// that is modified in place before serialisation.
    /// </summary>
    class Record
    {
        public Record(string id, JObject json)
        {
            Id = id;
            JSON = json;
        }

        public string Id { get; set; }
        public JObject JSON { get; }
    }
}
