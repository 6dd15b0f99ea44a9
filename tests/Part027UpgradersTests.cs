/*
 * Covers the database upgrade scripts at three levels: the provider's list of scripts, a full
 * server start against a SqlStandInDatabase whose recorded Statements show what ran, and export
 * sets upgraded in memory. The shared ServerFactory fixture supplies the provider and
 * ExportSetUpgrader, while Start builds a fresh factory for each database so that each start runs
 * the upgrade on it. InMemoryExportSet and RecordingExecutor let single scripts run without a
 * database, and Script picks one script by its exact name.
 */
using System.Data;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DbUp.Engine.Output;
using DbUp.Support;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Core.Security.MasterKey;
using Octopus.Shared;
using Octopus.Upgraders;
using Octopus.Upgraders.ExportSet;
using Octopus.Upgraders.UpgradeScripts;
using SqlServerStandIn;

namespace Octopus.Tests;

/// <summary>
/// The database upgrade scripts: found and ordered by the provider, run by the start through DbUp,
/// and applied to an imported export set.
/// </summary>
[Collection(ServerCollection.Name)]
public class Part027UpgradersTests(ServerFactory server)
{
    [Fact]
    public void ProviderFindsEveryScriptInNameOrderWithUniqueNames()
    {
        var names = server.Services.GetRequiredService<IUpgradeScriptProvider>().GetScripts().Select(s => s.Name).ToList();

        // The count only has a lower bound, so adding scripts never breaks this test.
        Assert.True(names.Count > 800);
        Assert.Equal(names.Count, names.Distinct(StringComparer.OrdinalIgnoreCase).Count());
        // Names must already be sorted case-insensitively, the same order
        // StartRunsEveryScriptOnceAndASecondStartNone expects the scripts to be journaled in.
        Assert.Equal(names.OrderBy(n => n, StringComparer.OrdinalIgnoreCase), names);
        // One script yields two entries, each suffixed with a process kind, and both must be
        // present.
        Assert.Contains("Script0301FixPackageAcquisitionForSteps - DeploymentProcess", names);
        Assert.Contains("Script0301FixPackageAcquisitionForSteps - RunbookProcess", names);
    }

    [Fact]
    public void StartRunsEveryScriptOnceAndASecondStartNone()
    {
        var database = new SqlStandInDatabase();
        var scriptNames = server.Services.GetRequiredService<IUpgradeScriptProvider>().GetScripts().Select(s => s.Name).ToArray();

        // A first start on an empty database runs and journals every script; each journal insert
        // carries the script name as its scriptName parameter.
        Start(database);
        var journaled = database.Statements.Where(s => s.CommandText.StartsWith("insert into [dbo].[SchemaVersions]")).Select(s => (string)s.Parameters["scriptName"]!).ToArray();
        Assert.Equal(scriptNames, journaled);
        var statementsAfterFirstStart = database.Statements.Count;

        // The second start on the same database finds every name journaled, so its only statements
        // are reads of the SchemaVersions table.
        Start(database);
        var secondStart = database.Statements.Skip(statementsAfterFirstStart).ToList();
        Assert.All(secondStart, s => Assert.StartsWith("select [ScriptName] from [dbo].[SchemaVersions]", s.CommandText));
    }

    [Fact]
    public void FastInitScriptRunsAndCreatesTheTablesTheScriptsCreate()
    {
        var script = server.Services.GetRequiredService<IUpgradeScriptProvider>().GetFastInitScript();
        var database = new SqlStandInDatabase();

        using (var connection = database.CreateConnection())
        {
            connection.Open();
            // The fast init script is one text that SqlCommandSplitter cuts into separate
            // commands, each run in turn on the one open connection.
            foreach (var text in new SqlCommandSplitter().SplitScriptIntoCommands(script))
            {
                using var command = connection.CreateCommand();
                command.CommandText = text;
                command.ExecuteNonQuery();
            }
        }

        Assert.Contains(database.Statements, s => s.CommandText.Contains("CREATE TABLE [dbo].[RunbookWebhookTrigger]"));
    }

    [Fact]
    public void StartFillsStepPackageMetadataAndGoesOnPastAnArchiveWithoutIt()
    {
        var database = new SqlStandInDatabase();
        using (var connection = database.CreateConnection())
        {
            connection.Open();
            var executor = new DbCommandExecutor(connection.CreateCommand);
            // Two step packages with empty metadata: the first archive holds a metadata.json
            // entry, the second only a readme.txt with the same JSON text.
            foreach (var (id, entryName) in new[] { ("StepPackages-1", "metadata.json"), ("StepPackages-2", "readme.txt") })
                executor.ExecuteNonQuery("INSERT INTO [dbo].[StepPackage] ([Id], [ZipArchive], [Metadata]) VALUES (@id, @zipArchive, '')",
                    new Dictionary<string, object> { ["id"] = id, ["zipArchive"] = Zip(entryName, "{\"Name\":\"web\"}") });
        }

        // After the start only StepPackages-1 gets a SET Metadata update; the archive without
        // metadata.json is passed over and the start still completes.
        Start(database);

        var filled = database.Statements.Where(s => s.CommandText.Contains("SET Metadata")).Select(s => (string)s.Parameters["id"]!);
        Assert.Equal(["StepPackages-1"], filled);

        static byte[] Zip(string entryName, string text)
        {
            using var stream = new MemoryStream();
            // The archive is disposed before stream.ToArray because ZipArchive in Create mode
            // writes its central directory on dispose; reading the stream earlier would give an
            // incomplete zip.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry(entryName).Open()))
                writer.Write(text);
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Builds a new server host with this database registered as a singleton; creating a client
    /// starts the host, which runs the upgrade against it, and disposing the factory stops it
    /// again, so Start can run twice on one database.
    /// </summary>
    static void Start(SqlStandInDatabase database)
    {
        using var factory = new ServerFactory().WithWebHostBuilder(b => b.ConfigureServices(s => s.AddSingleton(database)));
        factory.CreateClient().Dispose();
    }

    [Fact]
    public void ExportSetIsUpgradedAndAnUnknownHistoryRefused()
    {
        var upgrader = server.Services.GetRequiredService<ExportSetUpgrader>();
        // A random 32-byte master key per test; the same encryption prepares the encrypted
        // certificate fields and is handed to the upgrade so it can decrypt them.
        var encryption = new UpgradeScriptEncryption(new StoredMasterKeyEncryption(RandomNumberGenerator.GetBytes(32)));
        using var certificate = CreateCertificate();
        var exportSet = new InMemoryExportSet();
        // The certificate is stored as encrypted base64 of a password-protected PFX, with its
        // password encrypted alongside.
        exportSet.AddExportSetFile("Certificates-1", "Certificate", "web", new JObject
        {
            ["Id"] = "Certificates-1", ["Name"] = "web", ["SpaceId"] = "Spaces-1",
            ["CertificateData"] = encryption.Encrypt(Convert.ToBase64String(certificate.Export(X509ContentType.Pfx, "pw"))),
            ["Password"] = encryption.Encrypt("pw")
        }.ToString());

        upgrader.Upgrade(exportSet, new ExportSetUpgradeContext(encryption));

        // Upgrading an export set with no history applies every script and records all their
        // names, in provider order, as its SchemaVersions.
        Assert.Equal(server.Services.GetRequiredService<IUpgradeScriptProvider>().GetScripts().Select(s => s.Name), exportSet.SchemaVersions);
        // The metadata script has read the PFX with its password: a valid PKCS#12 with a private
        // key, whose root thumbprint is the self-signed certificate's own.
        var metadata = JObject.Parse(exportSet.Files["Certificates-1"].JsonString)["CertificateMetadata"]!;
        Assert.Equal("Valid", (string?)metadata["Type"]);
        Assert.Equal("Pkcs12", (string?)metadata["CertificateDataFormat"]);
        Assert.True((bool)metadata["HasPrivateKey"]!);
        Assert.Equal(certificate.Thumbprint, (string?)metadata["RootCertificate"]!["Thumbprint"]);

        // This history holds a script name the provider does not know.
        var newer = new InMemoryExportSet { SchemaVersions = ["Script0271InitialiseGuidedFailureEnumValue", "Script9999FromALaterServer"] };
        // Upgrade refuses it with a ControlledFailureException naming the unknown script, and
        // SchemaVersions keeps its two entries.
        var refused = Assert.Throws<ControlledFailureException>(() => upgrader.Upgrade(newer, new ExportSetUpgradeContext(encryption)));
        Assert.Contains("Script9999FromALaterServer", refused.Message);
        Assert.Equal(2, newer.SchemaVersions.Length);
    }

    [Fact]
    public void ExportSetUpgradeCopesWithPlainReleasesFeaturesAndServiceNowSettings()
    {
        var exportSet = new InMemoryExportSet();
        // Two releases of one project whose versions differ only in a final punctuation mark.
        foreach (var (id, version) in new[] { ("Releases-1", "1.0 beta!"), ("Releases-2", "1.0 beta?") })
            exportSet.AddExportSetFile(id, "Release", version, new JObject { ["Id"] = id, ["ProjectId"] = "Projects-1", ["Version"] = version }.ToString());
        exportSet.AddExportSetFile("features", "Configuration", "Features", new JObject { ["IsDynamicInfrastructureEnabled"] = true }.ToString());
        exportSet.AddExportSetFile("Projects-1", "Project", "web", new JObject
        {
            ["Id"] = "Projects-1", ["Name"] = "web", ["SpaceId"] = "Spaces-1",
            ["ExtensionSettings"] = new JArray(new JObject { ["ExtensionId"] = "servicenow-integration", ["Values"] = new JObject { ["AutomaticStateTransition"] = null } })
        }.ToString());

        // No encryption is passed; the scripts that touch these documents are expected to complete
        // without one.
        server.Services.GetRequiredService<ExportSetUpgrader>().Upgrade(exportSet, new ExportSetUpgradeContext(null!));

        // Spaces and punctuation become dashes, so both versions would read "1.0-beta-"; the
        // second comes out with one more dash and the two stay distinct.
        Assert.Equal(["1.0-beta-", "1.0-beta--"], new[] { "Releases-1", "Releases-2" }.Select(id => (string?)Json(id)["Version"]));
        var features = Json("features");
        // The single IsDynamicInfrastructureEnabled flag ends up with
        // IsCloudTargetDiscoveryEnabled and IsStepUiFrameworkEnabled also set to true.
        Assert.True((bool)features["IsCloudTargetDiscoveryEnabled"]!);
        Assert.True((bool)features["IsStepUiFrameworkEnabled"]!);
        // A null AutomaticStateTransition value in the project's extension settings becomes an
        // AutomaticStateTransitionTarget of "None".
        Assert.Equal("None", (string?)Json("Projects-1")["ExtensionSettings"]![0]!["Values"]!["AutomaticStateTransitionTarget"]);

        JObject Json(string id) => JObject.Parse(exportSet.Files[id].JsonString);
    }

    [Fact]
    public void CertificateThatCannotBeReadGetsInvalidMetadata()
    {
        var encryption = new UpgradeScriptEncryption(new StoredMasterKeyEncryption(RandomNumberGenerator.GetBytes(32)));
        var exportSet = new InMemoryExportSet();
        exportSet.AddExportSetFile("Certificates-2", "Certificate", "bad", new JObject
        {
            ["Id"] = "Certificates-2", ["Name"] = "bad", ["SpaceId"] = "Spaces-1",
            ["CertificateData"] = encryption.Encrypt(Convert.ToBase64String(new byte[] { 1, 2, 3 })), ["Password"] = ""
        }.ToString());

        // Runs just this one script's export set step on the document.
        Script("Script0277CertificateMetadata").UpgradeExportSet(exportSet, new ExportSetUpgradeContext(encryption));

        var metadata = JObject.Parse(exportSet.Files["Certificates-2"].JsonString)["CertificateMetadata"]!;
        // A certificate that cannot be read does not stop the upgrade: it gets Type "Invalid" and
        // a non-empty ErrorMessage.
        Assert.Equal("Invalid", (string?)metadata["Type"]);
        Assert.False(string.IsNullOrEmpty((string?)metadata["ErrorMessage"]));
    }

    [Fact]
    public void StepUpgraderRewritesMatchingStepsOfAProcess()
    {
        var exportSet = new InMemoryExportSet();
        exportSet.AddExportSetFile("deploymentprocess-Projects-1", "DeploymentProcess", "process", new JObject
        {
            ["Id"] = "deploymentprocess-Projects-1",
            ["Steps"] = new JArray(
                Step("LetOctopusDecide", new JObject { ["StepPackageVersion"] = "1.0.0", ["Inputs"] = new JObject() }),
                Step("LetOctopusDecide", new JObject { ["ActionType"] = "Octopus.Script" }))
        }.ToString());

        // Both steps start with the same package requirement; only the first one's action carries
        // a StepPackageVersion, and only that step is rewritten to AfterPackageAcquisition.
        Script("Script0301FixPackageAcquisitionForSteps - DeploymentProcess").UpgradeExportSet(exportSet, new ExportSetUpgradeContext(null!));

        var steps = JObject.Parse(exportSet.Files["deploymentprocess-Projects-1"].JsonString)["Steps"]!;
        Assert.Equal("AfterPackageAcquisition", (string?)steps[0]!["PackageRequirement"]);
        Assert.Equal("LetOctopusDecide", (string?)steps[1]!["PackageRequirement"]);

        // Builds a step holding one action under the given package requirement.
        static JObject Step(string packageRequirement, JObject action) => new() { ["PackageRequirement"] = packageRequirement, ["Actions"] = new JArray(action) };
    }

    [Fact]
    public void CronCleanUpNamesMonthsAndDaysAndLeavesOtherExpressionsAlone()
    {
        // Row 1 uses numeric month and weekday ranges, row 2 a numeric weekday with #, row 3 a
        // minute of 61, and row 4 has only five fields.
        var executor = new RecordingExecutor(
            ("MachinePolicies-1", "0 30 9 ? 1-3 1-5"),
            ("MachinePolicies-2", "0 0 12 * * 1#2 2030"),
            ("MachinePolicies-3", "0 61 9 * * 1"),
            ("MachinePolicies-4", "30 9 * * 1"));

        // The script reads its rows through Stream and writes each change through ExecuteNonQuery.
        new Script0278SanitiseCronExpressions().UpgradeSql(executor, new NoOpUpgradeLog());

        // RecordingExecutor returns the same rows for every query, so updates aimed at other
        // tables can appear; only those against MachinePolicy are checked.
        var machinePolicyUpdates = executor.Updates.Where(u => u.Sql.Contains("[MachinePolicy]")).Select(u => (u.Id, u.Expression)).ToList();
        // 1-3 becomes Jan-Mar and 1-5 becomes Mon-Fri, 1#2 becomes Mon#2 with the year kept, and
        // policies 3 and 4 get no update at all.
        Assert.Equal([("MachinePolicies-1", "0 30 9 ? Jan-Mar Mon-Fri"), ("MachinePolicies-2", "0 0 12 * * Mon#2 2030")], machinePolicyUpdates);
    }

    /// <summary>
    /// Single throws unless exactly one script has this name, so a misspelt or duplicated name
    /// fails the test at once.
    /// </summary>
    UpgradeScript Script(string name) => server.Services.GetRequiredService<IUpgradeScriptProvider>().GetScripts().Single(s => s.Name == name);

    static X509Certificate2 CreateCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=upgrade-test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Valid from a day ago, so the certificate is already in force when the test reads it, and
        // for thirty days ahead.
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
    }

    /// <summary>
    /// An export set held in a dictionary keyed by document id; AddExportSetFile creates entries
    /// and SaveExportSetFile only overwrites the JSON of an existing one, throwing for an unknown
    /// id.
    /// </summary>
    class InMemoryExportSet : IExportSet
    {
        public record File(string DocumentId, string DocumentType) : IExportSetFile
        {
            public string JsonString { get; set; } = "";
        }

        public Dictionary<string, File> Files { get; } = new();
        public string[] SchemaVersions { get; set; } = [];
        /// <summary>
        /// The key is turned into a string, so a typed id finds the file added under its string
        /// form; an unknown id gives null.
        /// </summary>
        public IExportSetFile? TryGet<TKey>(TKey id) => Files.GetValueOrDefault(id!.ToString()!);
        // Read afresh, as the staged export set reads its files: a later save leaves what was read as it was.
        public IEnumerable<IExportSetFile> GetAll(string documentType) => Files.Values.Where(f => f.DocumentType == documentType).Select(f => f with { }).ToList();
        public void SaveExportSetFile(string id, string json) => Files[id].JsonString = json;
        public void AddExportSetFile(string id, string documentType, string name, string json) => Files[id] = new File(id, documentType) { JsonString = json };
    }

    /// <summary>
    /// Answers the cron script's query with the given (Id, Expression) rows and keeps its updates.
    /// </summary>
    class RecordingExecutor(params (string Id, string Expression)[] rows) : IDbCommandExecutor
    {
        /// <summary>
        /// Each update as its SQL text plus its id and expression parameters.
        /// </summary>
        public List<(string Sql, string Id, string Expression)> Updates { get; } = new();

        public int ExecuteNonQuery(string commandText, IDictionary<string, object>? commandParameters = null, CommandType? commandType = null)
        {
            // Every non-query is taken as an update carrying "id" and "expression" parameters, and
            // the reported row count is always 1.
            Updates.Add((commandText, (string)commandParameters!["id"], (string)commandParameters["expression"]));
            return 1;
        }

        /// <summary>
        /// Ignores the command text and parameters: every query yields the given rows through a
        /// DataTable reader, lazily, so rows are read only as the caller enumerates.
        /// </summary>
        public IEnumerable<T> Stream<T>(string commandText, Func<IDataRecord, T> convert, IDictionary<string, object>? commandParameters = null)
        {
            var table = new DataTable();
            table.Columns.Add("Id");
            table.Columns.Add("Expression");
            foreach (var row in rows)
                table.Rows.Add(row.Id, row.Expression);
            using var reader = table.CreateDataReader();
            while (reader.Read())
                yield return convert(reader);
        }

        /// <summary>
        /// The remaining executor members throw, so a script that used them would fail the test.
        /// </summary>
        public void ExecuteReader(string commandText, Action<IDataReader> readerAction, IDictionary<string, object>? commandParameters = null, CommandType? commandType = null) => throw new NotSupportedException();
        public void ExecuteReader(string commandText, Action<IDataRecord> recordAction, IDictionary<string, object>? commandParameters = null) => throw new NotSupportedException();
        public IEnumerable<T> Stream<T>(string commandText, Func<IDataReader, IEnumerable<T>> enumerableReaderAction, IDictionary<string, object>? commandParameters = null) => throw new NotSupportedException();
        public T ExecuteScalar<T>(string commandText, IDictionary<string, object>? commandParameters = null) => throw new NotSupportedException();
    }

    [Fact]
    public void DeprecationsGetLastModifiedAndIsEnabledByName()
    {
        var database = new SqlStandInDatabase();
        using var connection = database.CreateConnection();
        var executor = new DbCommandExecutor(connection.CreateCommand);
        // The configuration row holds each deprecation as a bare boolean.
        executor.ExecuteNonQuery("INSERT INTO [dbo].[Configuration] (Id, JSON) VALUES (@Id, @JSON)",
            new Dictionary<string, object> { ["Id"] = "deprecations", ["JSON"] = """{"ScriptCSLegacyMode":true,"ExampleEndpointLegacyMode":false}""" });

        Script("Script0603AddLastEnabledAtToDeprecations").UpgradeSql(executor, new NoOpUpgradeLog());

        var deprecations = JObject.Parse(executor.ExecuteScalar<string>("SELECT [JSON] FROM [Configuration] where [Id] = 'deprecations'"));
        // Each boolean is turned into an object whose lastModified is null and whose isEnabled
        // keeps the old value.
        Assert.Equal(JTokenType.Null, deprecations["ScriptCSLegacyMode"]!["lastModified"]!.Type);
        Assert.True((bool)deprecations["ScriptCSLegacyMode"]!["isEnabled"]!);
        Assert.False((bool)deprecations["ExampleEndpointLegacyMode"]!["isEnabled"]!);
    }
}
