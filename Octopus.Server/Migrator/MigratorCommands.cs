/*
 * Runs the export or import verb directly against the store that the started services expose. Run
 * parses the options after the verb and dispatches to Export or Import. It turns
 * ControlledFailureException and ArgumentException into a logged message and exit code 1, and lets
 * any other exception escape. Both verbs derive an encryption from --password and build their JSON
 * settings with it, so encrypted values in the files are written or read under that password.
 * Import checks the folder and the metadata first. It then builds a child Autofac scope with the
 * importers, their order and the validators, and hands these to ImportController.
 */
using Autofac;
using FluentValidation;
using Newtonsoft.Json;
using Octopus.Core.Configuration;
using Octopus.Core.Model.Events;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Security.MasterKey;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core;
using Octopus.Migrator.Core.DocumentImporters;
using Octopus.Migrator.Core.ExportProcess;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Migrator.Core.ImportProcess.SourceProviders;
using Octopus.Shared;
using Octopus.Shared.Configuration;
using Octopus.Shared.Util;
using Octopus.Time;
using Octopus.Versioning;

namespace Octopus.Server.Migrator;

/// <summary>
/// The migrator's verbs on the start's command line: "export" writes the server's store to a folder
/// of JSON files, "import" reads such a folder into it. Their options ("--name=value", or "--name"
/// for a switch) are those the exporter and importer configurations take.
/// </summary>
public static class MigratorCommands
{
    /// <summary>
    /// Only the first argument is checked, and the match is case-sensitive: "Export" is not a verb.
    /// </summary>
    public static bool IsMigratorCommand(string[] args) => args.Length > 0 && args[0] is "export" or "import";

    /// <summary>Runs the verb against the start's services; the exit code is 0 when it succeeded.</summary>
    public static int Run(IServiceProvider services, string[] args)
    {
        // Skip(1) drops the verb; arguments that do not start with "--" are ignored by Parse.
        var options = Options.Parse(args.Skip(1));
        var log = services.GetRequiredService<ISystemLog>();
        try
        {
            // Any verb other than "export" is handled as an import.
            if (args[0] == "export")
                Export(services, options, log);
            else
                Import(services, options, log);
            return 0;
        }
        catch (Exception ex) when (ex is ControlledFailureException or ArgumentException)
        {
            // Only the message is logged, with no stack trace. A FormatException from int.Parse in
            // --maxAge or bool.Parse in Switch is not caught here.
            log.Error(ex.Message);
            return 1;
        }
    }

    static ExportResult Export(IServiceProvider services, Options options, ISystemLog log)
    {
        // A missing --password throws ArgumentException from Required, which Run reports with exit
        // code 1.
        var encryption = StoredMasterKeyEncryption.FromPassword(options.Required("password"), false);
        var jsonSettings = JsonSettings.ForExportedFiles(encryption, services.GetRequiredService<IRelationalStorageSerializationConvertersRegistry>());
        // The name is parsed case-insensitively and defaults to CopyToFiles; an unknown name makes
        // Enum.Parse throw ArgumentException.
        var inlineScripts = Enum.Parse<ExporterConfiguration.InlineScriptBehaviour>(options.Value("inlineScripts") ?? nameof(ExporterConfiguration.InlineScriptBehaviour.CopyToFiles), true);
        var projects = options.Values("project");
        var projectGroups = options.Values("projectGroup");
        // With no --project and no --projectGroup the whole store is exported; naming either
        // switches to the partial configuration.
        var configuration = projects.Count == 0 && projectGroups.Count == 0
            ? new ExporterConfiguration(options.Value("directory")!, encryption, jsonSettings, options.Switch("includeTasklogs"), options.Switch("clean"), inlineScripts)
            : PartialConfiguration(options, encryption, jsonSettings, projectGroups, projects, inlineScripts);

        return new ExportController(configuration, services.GetRequiredService<IRawRelationalStore>(), services.GetRequiredService<IAttachmentStore>(),
            services.GetRequiredService<IOctopusFileSystem>(), services.GetRequiredService<IClock>(), services.GetRequiredService<IOctopusPaths>(),
            services.GetRequiredService<IRawEventStore>(), log).Export();
    }

    /// <summary>
    /// Reads an exported folder into this server's store, in one transaction: "--dryRun" rolls it
    /// back (nothing is written), "--force" commits despite errors, "--overwrite" replaces documents
    /// that exist here, "--maxAge=<days>" leaves out older history, "--includeTasklogs" copies the
    /// task logs ("--onlyLogs" only them, "--noLogs" none).
    /// </summary>
    static ImportResult Import(IServiceProvider services, Options options, ISystemLog log)
    {
        var directory = options.Required("directory");
        // The folder is checked before the password, so a wrong folder is reported first.
        if (!Directory.Exists(directory))
            throw new ControlledFailureException($"The folder '{directory}' does not exist.");
        var encryption = StoredMasterKeyEncryption.FromPassword(options.Required("password"), false);
        var jsonSettings = JsonSettings.ForExportedFiles(encryption, services.GetRequiredService<IRelationalStorageSerializationConvertersRegistry>());
        // The metadata is read before any importer is built, so a wrong password fails early.
        var metadata = ReadMetadata(directory, jsonSettings);

        using var scope = services.GetRequiredService<ILifetimeScope>().BeginLifetimeScope(builder =>
        {
            // Only concrete types that are not open generic definitions are registered, so every
            // one can be constructed as an IImporter.
            builder.RegisterAssemblyTypes(typeof(IImporter).Assembly).Where(t => typeof(IImporter).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition).As<IImporter>();
            builder.RegisterType<ImportOrder>().AsSelf();
            // One registration a service (a closed generic built for one service cannot be added to another).
            builder.RegisterGeneric(typeof(DocumentValidator<>)).As(typeof(IDocumentValidator<>));
            builder.RegisterGeneric(typeof(DocumentValidator<>)).As(typeof(IValidator<>));
        });
        // --dryRun wins over --force: with both, the import is rolled back.
        var commit = options.Switch("dryRun") ? ImportCommitBehavior.Rollback : options.Switch("force") ? ImportCommitBehavior.CommitDespiteValidationErrors : ImportCommitBehavior.Commit;
        // --onlyLogs wins over --noLogs.
        var rawLogs = options.Switch("onlyLogs") ? RawLogImportBehaviour.OnlyLogs : options.Switch("noLogs") ? RawLogImportBehaviour.NoLogs : RawLogImportBehaviour.Default;
        // With --maxAge=30, oldest is the current UTC time minus 30 days. A negative number puts
        // the cut-off in the future, and a non-number throws FormatException.
        var oldest = options.Value("maxAge") is { } days ? services.GetRequiredService<IClock>().GetUtcTime().AddDays(-int.Parse(days)) : (DateTimeOffset?)null;
        // Importers and their order are resolved from the child scope, which is disposed when
        // Import returns, after the import has finished.
        var configuration = new ImporterConfiguration(scope.Resolve<IEnumerable<IImporter>>(), scope.Resolve<ImportOrder>(), commit,
            options.Switch("overwrite") ? ExistingDocumentAction.Overwrite : ExistingDocumentAction.Skip, oldest, rawLogs, options.Switch("includeTasklogs"));

        // The source provider reads the same folder with the same encryption and settings that
        // were used to check the metadata.
        return new ImportController(configuration, services.GetRequiredService<IRawRelationalStore>(), services.GetRequiredService<IAttachmentStore>(),
            services.GetRequiredService<ILoggingConfiguration>(), metadata, services.GetRequiredService<IOctopusPaths>(), services.GetRequiredService<IRawEventStore>(), log,
            services.GetRequiredService<IOctopusKeyAllocator>()).Import(new ExportedFilesSourceProvider(directory, encryption, services.GetRequiredService<IOctopusFileSystem>(), jsonSettings, log));
    }

    /// <summary>The export's metadata.json; its known value, encrypted with the export's password, tells whether the password given is that one.</summary>
    static ServerMetadata ReadMetadata(string directory, JsonSerializerSettings jsonSettings)
    {
        var path = Path.Combine(directory, "metadata.json");
        if (!File.Exists(path))
            throw new ControlledFailureException($"The folder '{directory}' holds no metadata.json: it is no export.");
        try
        {
            // Deserializing decrypts the Hello value with the password's key. A wrong key either
            // throws CryptographicException or yields something other than MagicValue, and both
            // cases reach the same error below.
            var metadata = JsonConvert.DeserializeObject<ServerMetadata>(File.ReadAllText(path), jsonSettings)!;
            if (metadata.Hello?.Value == ServerMetadata.MagicValue)
                return metadata;
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
        }

        throw new ControlledFailureException("The password is not the one the export was made with.");
    }

    /// <summary>
    /// The releases exported with the projects: none (the default), "--releases=all", one version
    /// ("--releases=1.2.0"), or a range ("--releases=1.0.0..2.0.0").
    /// </summary>
    static PartialExporterConfiguration PartialConfiguration(Options options, IMasterKeyEncryption encryption, JsonSerializerSettings jsonSettings,
        IReadOnlyList<string> projectGroups, IReadOnlyList<string> projects, ExporterConfiguration.InlineScriptBehaviour inlineScripts)
    {
        var releases = options.Value("releases");
        IVersion? min = null, max = null;
        var range = PartialExporterConfiguration.ReleaseRangeKind.None;
        // "all" is matched case-insensitively.
        if (string.Equals(releases, "all", StringComparison.OrdinalIgnoreCase))
            range = PartialExporterConfiguration.ReleaseRangeKind.All;
        else if (releases?.Split("..") is [var from, var to])
            (range, min, max) = (PartialExporterConfiguration.ReleaseRangeKind.BetweenMinAndMaxVersion, VersionFactory.CreateOctopusVersion(from), VersionFactory.CreateOctopusVersion(to));
        else if (releases != null)
            (range, min) = (PartialExporterConfiguration.ReleaseRangeKind.SpecificVersion, VersionFactory.CreateOctopusVersion(releases));

        // When --releases is absent, the text "none" is passed along with the None range kind.
        return new PartialExporterConfiguration(options.Value("directory")!, encryption, jsonSettings, projectGroups, projects, releases ?? "none", range, min, max,
            options.Switch("ignoreHistory"), options.Switch("ignoreDeployments"), options.Switch("ignoreTenants"), options.Switch("ignoreCertificates"),
            options.Switch("ignoreMachines"), options.Switch("includeTasklogs"), options.Switch("clean"), inlineScripts);
    }

    class Options
    {
        /// <summary>
        /// Keeps every "--" argument in the order given, so repeated options can be read as a list
        /// or resolved by the last one.
        /// </summary>
        readonly List<(string Name, string? Value)> values = [];

        public static Options Parse(IEnumerable<string> args)
        {
            var options = new Options();
            foreach (var arg in args.Where(a => a.StartsWith("--")))
            {
                var separator = arg.IndexOf('=');
                // "--maxAge=30" becomes ("maxAge", "30"), "--clean" becomes ("clean", null), and
                // "--a=b=c" becomes ("a", "b=c").
                options.values.Add(separator < 0 ? (arg[2..], null) : (arg[2..separator], arg[(separator + 1)..]));
            }

            return options;
        }

        /// <summary>
        /// The last occurrence wins. When nothing matches, LastOrDefault returns the default tuple,
        /// whose Value is null; a bare switch also reads as null here.
        /// </summary>
        public string? Value(string name) => values.LastOrDefault(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase)).Value;

        /// <summary>
        /// The ArgumentException is caught by Run and reported with exit code 1.
        /// </summary>
        public string Required(string name) => Value(name) ?? throw new ArgumentException($"The option --{name} is required.");

        /// <summary>A repeated option, or one naming several values separated by commas.</summary>
        public IReadOnlyList<string> Values(string name)
            => values.Where(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase) && v.Value != null)
                .SelectMany(v => v.Value!.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).ToList();

        public bool Switch(string name)
            => values.Any(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase) && (v.Value == null || bool.Parse(v.Value)));
    }
}
