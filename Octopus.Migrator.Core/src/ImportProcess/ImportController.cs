/*
 * Imports an exported backup into a destination relational store using two transactions: the first
 * handles documents and attachments, the second raw task logs. The document pass first records
 * existing destination documents in an identity map. It then matches each source document, in
 * importer order, to an existing or newly allocated ID and caches its JSON. Later steps translate
 * compound ID prefixes, rebuild and convert the cached documents through their type's importer,
 * and store attachments under remapped keys. The commit behavior decides whether the document
 * transaction commits, commits despite errors, throws, or stays uncommitted as a dry run. Each
 * step's time is added to the shared result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using Octopus.Core.Configuration;
using Octopus.Core.Extensions;
using Octopus.Core.Model;
using Octopus.Core.Model.Artifacts;
using Octopus.Core.Model.Attachments;
using Octopus.Core.Model.Events;
using Octopus.Core.Model.Extensions;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;
using Octopus.Data.Model;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.DocumentImporters;
using Octopus.Migrator.Core.ExportProcess;
using Octopus.Migrator.Core.Pipeline;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared;
using Octopus.Shared.Configuration;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.ImportProcess
{
    public class ImportController
    {
        readonly ImporterConfiguration configuration;
        readonly IRawRelationalStore destinationStore;
        readonly IAttachmentStore attachmentStore;
        /// <summary>
        /// Importers keyed by document type. A document type with no entry here is skipped, both
        /// when reading the destination and when reading the backup.
        /// </summary>
        readonly IDictionary<Type, IImporter> importers;
        readonly ILoggingConfiguration loggingConfiguration;
        readonly ServerMetadata exportServerMetadata;
        readonly IOctopusPaths octopusPaths;
        readonly IRawEventStore eventStore;
        readonly ISystemLog systemLog;
        /// <summary>
        /// Gives each importer an order value. IdentifySourceDocuments sorts source documents by
        /// this value, and ConvertDocuments later processes them in that same order.
        /// </summary>
        readonly ImportOrder importOrder;
        readonly IOctopusKeyAllocator keyAllocator;
        /// <summary>
        /// Written by IdentifySourceDocuments and read by ConvertDocuments, so it is instance state
        /// shared between the two steps. A second call to Import replaces it.
        /// </summary>
        List<(string Json, string? SourceFilePath)>? convertCache;

        public ImportController(ImporterConfiguration configuration, IRawRelationalStore destinationStore, IAttachmentStore attachmentStore, ILoggingConfiguration loggingConfiguration,
            ServerMetadata exportServerMetadata, IOctopusPaths octopusPaths, IRawEventStore eventStore, ISystemLog systemLog, IOctopusKeyAllocator keyAllocator)
        {
            this.configuration = configuration;
            this.destinationStore = destinationStore;
            this.attachmentStore = attachmentStore;
            // Importers and import order are copied out of the configuration once, so later
            // changes to the configuration object's properties are not seen here.
            importers = configuration.Importers;
            importOrder = configuration.ImportOrder;
            this.loggingConfiguration = loggingConfiguration;
            this.exportServerMetadata = exportServerMetadata;
            this.octopusPaths = octopusPaths;
            this.eventStore = eventStore;
            this.systemLog = systemLog;
            this.keyAllocator = keyAllocator;
        }

        /// <summary>
        /// Runs documents first, then task logs. The identity map built during the document pass is
        /// passed to the task log pass. If the document pass throws, task logs are never imported.
        /// </summary>
        public ImportResult Import(IImportedDocumentSource backup)
        {
            LogConfiguredSettings();

            // The returned context carries both the result and the identity map that
            // ImportTaskLogs reuses.
            var documentImportContext = ImportDocuments(backup);

            var taskLogsImportContext = ImportTaskLogs(backup, documentImportContext.IdentityMap);

            // The two results are merged, so durations and counts from both passes appear in the
            // single report.
            var result = documentImportContext.Result.Combine(taskLogsImportContext.Result);

            LogResults(result);

            return result;
        }

        ImportContext ImportDocuments(IImportedDocumentSource backup)
        {
            // Disposed when this method returns, including when CommitOperation throws. Only
            // CommitOperation commits it.
            using var destinationTransaction = destinationStore.BeginTransaction("ImportController.ImportDocuments", IsolationLevel.ReadCommitted);
            var tableNameProvider = new TableNameProvider();
            var context = new ImportContext(configuration, destinationTransaction, backup, new IdentityMap(destinationTransaction, systemLog), exportServerMetadata,
                new IdAllocator(keyAllocator, tableNameProvider));

            // Destination documents must be in the identity map before source documents are
            // matched, so a source document can find an existing destination document.
            ExecuteWithTimer(context, "Add destination documents to identity map", AddDestinationDocumentsToIdentityMap);
            // This step also fills convertCache, which ConvertDocuments reads later. Its relative
            // order must not change.
            ExecuteWithTimer(context, "Match source documents to destination documents or new Ids", IdentifySourceDocuments);
            // In OnlyLogs mode only the two identity steps run, so the commit below mostly
            // persists the audit event.
            if (configuration.RawLogImportBehaviour != RawLogImportBehaviour.OnlyLogs)
            {
                ExecuteWithTimer(context, "Identify attachments", IdentifyAttachments);
                // Runs after every source document has been identified, so all mappings exist when
                // prefixes are translated.
                ExecuteWithTimer(context, "Translate compound IDs", TranslateCompoundIds);
                ExecuteWithTimer(context, "Convert documents", ConvertDocuments);
                ExecuteWithTimer(context, "Import attachments", ImportAttachments);
            }

            // The error count is taken before the audit event is written. This lets
            // CommitOperation decide based on errors from the steps above.
            var hasErrors = LogErrors(context.Result);
            // The audit event is written through the same transaction before the commit decision,
            // so it shares that transaction's outcome.
            AddAuditEvent(context, destinationTransaction, "documents");
            CommitOperation(hasErrors, context, destinationTransaction);
            return context;
        }

        ImportContext ImportTaskLogs(IImportedDocumentSource backup, IIdentityMap serverTasksIdentityMap)
        {
            using var destinationTransaction = destinationStore.BeginTransaction("ImportController.ImportTaskLogs", IsolationLevel.ReadCommitted);
            // This pass runs in a separate transaction from documents. It commits on its own, even
            // when the document pass was left uncommitted as a dry run.
            var tableNameProvider = new TableNameProvider();
            var context = new ImportContext(configuration, destinationTransaction, backup, serverTasksIdentityMap, exportServerMetadata,
                new IdAllocator(keyAllocator, tableNameProvider));

            // All three conditions must hold: task logs are requested, the raw log behavior is not
            // NoLogs, and this is not a dry run. Otherwise nothing is imported and nothing is
            // committed here.
            if (configuration.IncludeTaskLogs && configuration.RawLogImportBehaviour != RawLogImportBehaviour.NoLogs && configuration.CommitBehavior != ImportCommitBehavior.Rollback)
            {
                var taskLogImporter = new TaskLogImporter(octopusPaths, systemLog);
                ExecuteWithTimer(context, "Import Raw Task logs", taskLogImporter.Import);
                // The return value is ignored. Errors in this pass are logged, but the commit
                // below still runs.
                LogErrors(context.Result);
                AddAuditEvent(context, destinationTransaction, "task logs");
                destinationTransaction.Commit();
            }

            context.Result.Committed = true;

            return context;
        }

        void LogResults(ImportResult result)
        {
            ReportHeading("Import Results");
            // Prints the result tree with the arguments 0, 3, 3 as passed to ToStringRecursive.
            systemLog.Info(Environment.NewLine + result.ToStringRecursive(0, 3, 3));
            // Duration is the sum of the step times added by ExecuteWithTimer across both passes.
            systemLog.InfoFormat("Import took {0}s", result.Duration.ToString(@"hh\:mm\:ss"));
            ReportHeading("Detailed logging");
            systemLog.InfoFormat("Please look in the Octopus logs directory {0} for detailed logging information", loggingConfiguration.LogsDirectory);
        }

        bool LogErrors(ImportResult result)
        {
            // Only entries counted under ReplaceStatus.Error decide this. An errorCount of 1
            // prints "1 error was", and 2 prints "2 errors were". The n0 format adds group
            // separators, for example 1,234.
            var hasErrors = result.CountOf(ReplaceStatus.Error) > 0;
            if (hasErrors)
            {
                var errorCount = result.CountOf(ReplaceStatus.Error);
                systemLog.ErrorFormat("{0:n0} {1} encountered", errorCount, errorCount > 1 ? "errors were" : "error was");
                foreach (var error in result.Errors)
                    systemLog.Error("  " + error);
            }

            return hasErrors;
        }

        /// <summary>
        /// Logs the heading before the step runs and adds the elapsed time to the context's result.
        /// If the step throws, no time is logged or added.
        /// </summary>
        void ExecuteWithTimer(ImportContext ctx, string name, Action<ImportContext> work)
        {
            var timer = Stopwatch.StartNew();
            ReportHeading(name);

            work(ctx);

            timer.Stop();
            systemLog.InfoFormat("Step took {0}s", timer.Elapsed.ToString(@"hh\:mm\:ss"));
            ctx.Result.Duration += timer.Elapsed;
        }

        /// <summary>
        /// There are three paths. CommitDespiteValidationErrors always commits. Commit commits only
        /// when there are no errors and otherwise throws. Any other value, such as Rollback, leaves
        /// the transaction uncommitted and marks the result as not committed.
        /// </summary>
        void CommitOperation(bool hasErrors, ImportContext context, IRawRelationalTransaction transaction)
        {
            if (configuration.CommitBehavior == ImportCommitBehavior.CommitDespiteValidationErrors)
            {
                ReportHeading(hasErrors
                    ? "Document import complete, committing transaction despite errors"
                    : "Document Import complete, committing transaction");
                transaction.Commit();
                context.Result.Committed = true;

                if (hasErrors)
                {
                    systemLog.Warn("");
                    systemLog.Warn("The transaction was committed despite these errors.");
                    systemLog.Warn("This may result in problems later.");
                    systemLog.Warn("Please address each of the errors listed.");
                }

                // Explanations are printed only on this path, and they are printed at Error level
                // even when the commit succeeded.
                if (context.Result.Explanations.Any())
                {
                    systemLog.Error(Environment.NewLine);
                    systemLog.Error("Notes");
                    systemLog.Error("-----");
                    systemLog.Error(Environment.NewLine);
                    foreach (var explanation in context.Result.Explanations)
                    {
                        systemLog.Error(Environment.NewLine);
                        systemLog.Error("  " + explanation);
                    }

                    systemLog.Error(Environment.NewLine);
                }
            }
            else if (configuration.CommitBehavior == ImportCommitBehavior.Commit)
            {
                // Throwing here leaves the transaction uncommitted and stops Import before the
                // task log pass.
                if (hasErrors)
                {
                    systemLog.Error("The transaction will be rolled back");
                    context.Result.Committed = false;
                    throw new ControlledFailureException(string.Format("{0:n0} errors were encountered", context.Result.CountOf(ReplaceStatus.Error)));
                }

                ReportHeading("Document Import complete, committing transaction");
                transaction.Commit();
                context.Result.Committed = true;
            }
            else
            {
                // Dry run: the result still lists every change the steps recorded, so the caller
                // can see what a real run would do.
                ReportHeading(hasErrors
                    ? "Import would result in the following changes (if forced)"
                    : "Import will result in the following changes if dry-run was not selected");
                context.Result.Committed = false;
            }
        }

        void AddAuditEvent(ImportContext context, IRawWriteQueryExecutor transaction, string importType)
        {
            // The event has a null space ID. Its details are the result text at the moment the
            // event is built.
            var importEvent = Event.Build(EventCategory.Importing, (SpaceId?)null)
                .Append("Imported " + importType + " using Octopus migration tools")
                .WithDetails(context.Result.ToString());

            // Stored through the caller's transaction, so whether it persists depends on that
            // transaction being committed.
            eventStore.Store(transaction, importEvent);
        }

        void LogConfiguredSettings()
        {
            systemLog.Info("Migrator assembly version " + typeof(ImportResult).Assembly.GetInformationalVersion());

            if (configuration.CommitBehavior == ImportCommitBehavior.Rollback)
                systemLog.Info("Performing a dry run (changes will not be committed)");

            if (configuration.RawLogImportBehaviour == RawLogImportBehaviour.NoLogs)
                systemLog.Info("Skipping task log import");

            if (configuration.RawLogImportBehaviour == RawLogImportBehaviour.OnlyLogs)
                systemLog.Info("Importing just task logs");

            // Oldest is greater than MinValue only when a maximum age was configured, so the
            // default value prints nothing.
            if (configuration.Oldest > DateTimeOffset.MinValue)
                systemLog.Info("Maxage parameter restricts history to anything after " + configuration.Oldest);
        }

        static void TranslateCompoundIds(ImportContext context)
        {
            // Every distinct prefix gets a trailing hyphen before translation. For example, a
            // prefix "X" becomes "X-".
            var prefixes = GetCompoundIdPrefixes();
            foreach (var prefix in prefixes)
                context.IdentityMap.TranslateId(prefix + "-");
        }

        static IEnumerable<string> GetCompoundIdPrefixes()
        {
            // Scans every type in the assembly that defines CompoundIdAttribute. Types without the
            // attribute produce null.
            var ids = from type in typeof(CompoundIdAttribute).Assembly.GetTypes()
                      let attribute = type.GetCustomAttribute<CompoundIdAttribute>()
                      select attribute?.Prefix;

            // Distinct collapses all the nulls into one entry, and Where then removes it, leaving
            // only real prefixes.
            return ids.Distinct().Where(p => p != null)!;
        }

        void ReportHeading(string heading)
        {
            systemLog.Info("");
            systemLog.Info(heading);
        }

        void AddDestinationDocumentsToIdentityMap(ImportContext context)
        {
            // Counts only the documents whose identity the map returned as non-null. Skipped types
            // add 0.
            var count = 0;

            // In OnlyLogs mode only the ServerTask table below is loaded, which is all the task
            // log import needs to match against.
            if (configuration.RawLogImportBehaviour != RawLogImportBehaviour.OnlyLogs)
            {
                count += AddTable<Octopus.Core.Model.Accounts.Spaces.SpaceAccount, string>(context);
                count += AddTable<Octopus.Core.Model.Projects.ActionTemplate, string>(context);
                count += AddTable<Octopus.Core.Model.Users.ApiKey, string>(context);
                count += AddTable<Octopus.Core.Model.ServerTasks.Artifact, string>(context);
                count += AddTable<Octopus.Core.Model.Projects.Channel, string>(context);
                count += AddTable<Octopus.Core.Model.Projects.CommunityActionTemplate, string>(context);
                count += AddTable<Octopus.Core.Model.Projects.ActionTemplateVersion, string>(context);
                // Singleton documents are loaded by their fixed ID. AddOne returns 0 when the load
                // yields null, so a fresh destination without that record is fine.
                count += AddOne<Octopus.Core.Model.Installation.License, string>(context, context.Transaction.Load<Octopus.Core.Model.Installation.License>(Octopus.Core.Model.Installation.License.CurrentId));
                count += AddOne<Octopus.Core.Model.Smtp.SmtpConfiguration, string>(context, context.Transaction.Load<Octopus.Core.Model.Smtp.SmtpConfiguration>(Octopus.Core.Model.Smtp.SmtpConfiguration.SingletonId));
                count += AddOne<Octopus.Core.Model.Configuration.CertificateConfiguration, string>(context, context.Transaction.Load<Octopus.Core.Model.Configuration.CertificateConfiguration>(Octopus.Core.Model.Configuration.CertificateConfiguration.GlobalId));
                count += AddOne<Octopus.Core.Model.Features.FeaturesConfiguration, string>(context, context.Transaction.Load<Octopus.Core.Model.Features.FeaturesConfiguration>(Octopus.Core.Model.Features.FeaturesConfiguration.SingletonId));
                count += AddOne<Octopus.Core.Model.Configuration.Server.ServerConfiguration, string>(context, context.Transaction.Load<Octopus.Core.Model.Configuration.Server.ServerConfiguration>(Octopus.Core.Model.Configuration.Server.ServerConfiguration.SingletonId));
                count += AddOne<Octopus.Core.WebPortal.WebPortalConfiguration, string>(context, context.Transaction.Load<Octopus.Core.WebPortal.WebPortalConfiguration>(Octopus.Core.WebPortal.WebPortalConfiguration.SingletonId));
                // ExtensionConfiguration is read with a raw query instead of Query<T>. It is
                // counted the same way as the other tables.
                count += AddExtensionConfigurations(context);
                count += AddTable<Octopus.Core.Model.Dashboards.DashboardConfiguration, string>(context);
                count += AddTable<Octopus.Core.Model.Environments.StaticDeploymentEnvironment, string>(context);
                count += AddTable<Octopus.Core.Model.Projects.DeploymentProcess, Octopus.Core.Model.Projects.DeploymentProcessIdentifier>(context);
                count += AddTable<Octopus.Core.Model.Feeds.Feed, string>(context);
                count += AddTable<Octopus.Core.Model.ServerTasks.Interruption, string>(context);
                count += AddTable<Octopus.Core.Model.Users.Invitation, Octopus.Server.MessageContracts.Features.Users.InvitationId>(context);
                count += AddTable<Octopus.Core.Model.Variables.LibraryVariableSet, string>(context);
                count += AddTable<Octopus.Core.Model.Lifecycles.Lifecycle, string>(context);
                count += AddTable<Octopus.Core.Model.Policies.MachinePolicy, string>(context);
                count += AddTable<Octopus.Core.Model.Machines.DeploymentTargets.DeploymentTarget, string>(context);
                count += AddTable<Octopus.Core.Model.NuGet.IndexedPackage, string>(context);
                count += AddTable<Octopus.Core.Model.Clustering.OctopusServerNode, string>(context);
                count += AddTable<Octopus.Core.Model.Projects.Project, string>(context);
                count += AddTable<Octopus.Core.Model.Projects.ProjectTrigger.ProjectTrigger, string>(context);
                count += AddTable<Octopus.Core.Model.Projects.ProjectGroup, string>(context);
                count += AddTable<Octopus.Core.Model.Projects.Release, Octopus.Server.MessageContracts.Features.Projects.Releases.ReleaseId>(context);
                count += AddTable<Octopus.Core.Model.Users.Team, string>(context);
                count += AddTable<Octopus.Core.Model.Users.ScopedUserRole, string>(context);
                count += AddTable<Octopus.Core.Model.Spaces.Space, string>(context);
                count += AddTable<Octopus.Core.Model.Users.User, Octopus.Server.MessageContracts.Features.Users.UserId>(context);
                count += AddTable<Octopus.Core.Model.Users.UserRole, string>(context);
                count += AddTable<Octopus.Core.Model.Subscriptions.Subscription, string>(context);
                count += AddTable<Octopus.Core.Model.Variables.ProjectVariables, Octopus.Core.Model.Variables.VariableSetIdentifier>(context);
                count += AddTable<Octopus.Core.Model.Variables.LibraryVariables, Octopus.Core.Model.Variables.VariableSetIdentifier>(context);
                count += AddTable<Octopus.Core.Model.Events.Event, string>(context);
                count += AddTable<Octopus.Core.Model.Projects.Deployment, Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments.DeploymentId>(context);
                count += AddTable<Octopus.Core.Model.Tenants.Tenant, string>(context);
                count += AddTable<Octopus.Core.Model.TagSets.TagSet, string>(context);
                count += AddTable<Octopus.Core.Model.Variables.TenantVariable, string>(context);
                count += AddTable<Octopus.Core.Model.Machines.Workers.Worker, string>(context);
                count += AddTable<Octopus.Core.Model.WorkerPools.WorkerPool, string>(context);
                count += AddTable<Octopus.Core.Model.Projects.Runbook, Octopus.Core.Model.Projects.RunbookIdentifier>(context);
                count += AddTable<Octopus.Core.Model.Projects.RunbookProcess, Octopus.Core.Model.Projects.RunbookProcessIdentifier>(context);
                count += AddTable<Octopus.Core.Model.Projects.RunbookSnapshot, string>(context);
                count += AddTable<Octopus.Core.Model.Projects.RunbookRun, string>(context);
                count += AddTable<Octopus.Core.Model.Machines.Proxy, string>(context);
            }

            // ServerTask is added in every mode, including OnlyLogs, because task logs are matched
            // against server tasks.
            count += AddTable<Octopus.Core.Model.ServerTasks.ServerTask, string>(context);

            // For example, 3 tables of 10 rows each print "  30 destination documents added". With
            // no rows, the message says none were found.
            systemLog.Info(count == 0 ? "  No destination documents found" : "  " + count + " destination documents added");
        }

        /// <summary>
        /// Streams every destination row of TDocument through the pipeline and records each row in
        /// the identity map. The registered importer must implement IImporter&lt;TDocument&gt;, or
        /// the cast throws.
        /// </summary>
        int AddTable<TDocument, TKey>(ImportContext context)
            where TDocument : class, IId<TKey>
        {
            if (!importers.TryGetValue(typeof(TDocument), out var importerForT))
            {
                systemLog.TraceFormat("  Skipped destination type {0}", typeof(TDocument).Name);
                return 0;
            }

            var typedImporter = (IImporter<TDocument>) importerForT;
            var result = context.Transaction.Query<TDocument>();
            var count = 0;
            using var cts = new CancellationTokenSource();
            // Every non-null identity returned by AddDestinationDocument is logged verbosely and
            // counted. Null results are dropped before the loop body.
            foreach (var identity in result
                         .Start(4, cts.Token)
                         .Then(item => context.IdentityMap.AddDestinationDocument<TDocument, TKey>(typedImporter, item), 4)
                         .Where(identity => identity != null))
            {
                systemLog.Verbose("  " + identity);
                count++;
            }

            return count;
        }

        int AddExtensionConfigurations(ImportContext context)
        {
            var concreteType = typeof(ExtensionConfiguration);
            if (!importers.TryGetValue(concreteType, out var importerForT))
            {
                systemLog.TraceFormat("  Skipped destination type {0}", concreteType.Name);
                return 0;
            }

            var typedImporter = (IImporter<ExtensionConfiguration>) importerForT;
            // The interpolated SQL has no holes, so it is sent as fixed text. Rows are mapped to
            // ExtensionConfiguration by the EF Core SqlQuery call.
            var result = context.Transaction.DbContext.Database.SqlQuery<ExtensionConfiguration>($"SELECT * FROM ExtensionConfiguration");
            var count = 0;
            using var cts = new CancellationTokenSource();
            foreach (var identity in result
                         .Start(4, cts.Token)
                         .Then(item => context.IdentityMap.AddDestinationDocument<ExtensionConfiguration, string>(typedImporter, item), 4)
                         .Where(identity => identity != null))
            {
                systemLog.Verbose("  " + identity);
                count++;
            }

            return count;
        }

        /// <summary>
        /// Adds a single already-loaded document and returns 1 or 0. A null item returns before the
        /// importer lookup, so a missing singleton is never reported as skipped.
        /// </summary>
        int AddOne<TDocument, TKey>(ImportContext context, TDocument? item)
            where TDocument : class, IId<TKey>
        {
            if (item == null)
                return 0;
            if (!importers.TryGetValue(typeof(TDocument), out var importerForT))
            {
                systemLog.TraceFormat("  Skipped destination type {0}", typeof(TDocument).Name);
                return 0;
            }

            // Uses as instead of a cast, so an importer of the wrong type yields null rather than
            // an exception at this point.
            var typedImporter = importerForT as IImporter<TDocument>;
            return context.IdentityMap.AddDestinationDocument<TDocument, TKey>(typedImporter, item) != null ? 1 : 0;
        }

        void IdentifySourceDocuments(ImportContext context)
        {
            // Import desired documents in predictable order, not enumeration order.
            var documents = from document in context.Backup.ReadDocuments()
                            let importer = GetImporter(document)
                            where importer != null
                            let order = importOrder.For(importer)
                            group new { Document = document, Importer = importer } by order
                into g
                            orderby g.Key
                            from a in g
                            select a;

            // Only the JSON text (and its source file) is kept, in import order. ConvertDocuments rebuilds the documents
            // from it in the same order. Every document with an importer is cached, including in
            // OnlyLogs mode.
            convertCache = [];
            foreach (var a in documents)
            {
                convertCache.Add((a.Document.JsonString, a.Document.SourceFilePath));
                // In OnlyLogs mode every document is still cached, but only ServerTask documents
                // are identified, which is enough to map task logs.
                if (configuration.RawLogImportBehaviour != RawLogImportBehaviour.OnlyLogs || a.Document.DocumentType == typeof(Octopus.Core.Model.ServerTasks.ServerTask))
                {
                    AddToContext(context, a.Importer, a.Document);
                }
            }
        }

        /// <summary>
        /// The importer's Filter runs first, and only documents it accepts are matched against the
        /// identity map. A ControlledFailureException records an error and moves on to the next
        /// document. Any other exception propagates and ends the import.
        /// </summary>
        void AddToContext(ImportContext context, IImporter importer, ImportedDocument source)
        {
            try
            {
                systemLog.TraceFormat("  Identifying {0} {1}", source.SourceId, source.Name);
                if (importer.Filter(source, context))
                    context.IdentityMap.MatchImportedDocument(context, importer, source, GetAllocator(context, source));
            }
            catch (ControlledFailureException e)
            {
                systemLog.WarnFormat("  {0}", e.Message);
                context.Result.AddError(e.Message);
            }
        }

        /// <summary>
        /// Returns a factory rather than an ID, so an ID is produced only when the factory is
        /// invoked. The checks run in order, and the first match wins.
        /// </summary>
        Func<string?> GetAllocator(ImportContext context, ImportedDocument doc)
        {
            // Special case for space manager teams, we need to explicitly create new ids to preserve the relationships
            if (doc.DocumentType == typeof(Octopus.Core.Model.Users.Team) && doc.SourceId.StartsWith(Octopus.Core.Model.Users.Team.SpaceManagersTeamIdPrefix))
                return () =>
                {
                    var spaceId = context.IdentityMap.Remap((SpaceId?) null, doc.SourceSpaceId);
                    return Octopus.Core.Model.Users.Team.SpaceManagersTeamIdFor(spaceId);
                };

            if (configuration.CommitBehavior == ImportCommitBehavior.Rollback)
                return () => Guid.NewGuid().ToString().Substring(23, 12);

            // OnlyLogs returns null, so no destination ID is allocated for matched documents in
            // that mode.
            if (configuration.RawLogImportBehaviour == RawLogImportBehaviour.OnlyLogs)
                return () => null;

            // Normal runs draw a fresh key from the allocator for the document's type and key
            // type.
            return () => context.IdAllocator.AllocateId(doc.DocumentType, doc.DocumentKeyType).ToString();
        }

        /// <summary>
        /// Runs before ConvertDocuments, so each attachment key is already mapped when documents
        /// are converted.
        /// </summary>
        void IdentifyAttachments(ImportContext context)
        {
            foreach (var attachment in context.Backup.ReadAttachments())
            {
                var newKey = attachment.Key;
                // The key is resolved within the attachment's space through RemapOrCurrent. The
                // remapped value is registered under that same value in MapAttachment below.
                newKey = context.IdentityMap.RemapOrCurrent(attachment.SpaceId, newKey);

                systemLog.VerboseFormat("  Mapped attachment key '{0}' to '{1}'", attachment.Key, newKey);

                context.IdentityMap.MapAttachment(attachment.SpaceId, newKey, typeof(AttachmentReference), newKey);
            }
        }

        void ConvertDocuments(ImportContext context)
        {
            // Every cached document was found to have an importer when it was cached, so Importer
            // is not null here.
            // The source file goes with the text, since a process's extracted scripts are read from beside it.
            var all = from cached in convertCache
                      let doc = context.Backup.CreateDocument(cached.Json).FromSourceFile(cached.SourceFilePath)
                      select new { Document = doc, Importer = GetImporter(doc) };

            foreach (var item in all)
            {
                var source = item.Document;
                try
                {
                    systemLog.Verbose("  Converting " + source.DocumentType.Name + " " + source.SourceId);
                    // Filter runs again here on the rebuilt document, so a document can be
                    // identified but still not converted.
                    if (!item.Importer.Filter(source, context))
                    {
                        systemLog.TraceFormat("  Filtered out {0}", source.SourceId);
                        continue;
                    }

                    item.Importer.Import(source, context);
                }
                catch (ControlledFailureException e)
                {
                    systemLog.ErrorFormat("  Error importing {0} '{1}' ({2}):", source.DocumentType.Name, source.Name, source.SourceId);
                    systemLog.ErrorFormat("  {0}", e.Message);
                    // Counted as ReplaceStatus.Error, so it is included in LogErrors and can stop
                    // a Commit-mode run in CommitOperation.
                    context.Result.Increment(ReplaceStatus.Error, e.Message);
                }
                catch (Exception e)
                {
                    systemLog.ErrorFormat(e, "  An unexpected error occurred when processing document with source ID '{0}': {1}", source.SourceId, e.Message);
                    // Logs the full JSON before rethrowing. The unexpected exception ends the
                    // whole document pass without reaching the commit.
                    systemLog.Info("  The document content was: " + source.Json);
                    throw;
                }
            }
        }

        IImporter? GetImporter(ImportedDocument source)
        {
            // Returns null when no importer is registered for the document's type. Callers use
            // this to drop the document.
            importers.TryGetValue(source.DocumentType, out var importer);
            return importer;
        }

        /// <summary>
        /// Reads the backup's attachments again and writes each one under its remapped key. The
        /// checks run in order: unmapped keys, then existing keys with Skip, then dry run, then
        /// Put.
        /// </summary>
        void ImportAttachments(ImportContext context)
        {
            foreach (var attachment in context.Backup.ReadAttachments())
            {
                var key = context.IdentityMap.RemapOptional(attachment.SpaceId, attachment.Key);
                // A null key means no mapping was recorded for this attachment in its space, so it
                // is counted as SkippedIncomplete.
                if (key == null)
                {
                    systemLog.WarnFormat("  Skipped " + attachment.Key + " no matching Artifact found in database");
                    context.Result.Increment(ReplaceStatus.SkippedIncomplete, "Attachment");
                    continue;
                }

                using var stream = new MemoryStream(attachment.Bytes);
                // An existing key is overwritten unless the context's ExistingDocumentAction is
                // Skip.
                if (attachmentStore.Exists(key) && context.ExistingDocumentAction == ExistingDocumentAction.Skip)
                {
                    systemLog.InfoFormat("     {0} skipped because no overwrites selected", attachment.Key);
                    continue;
                }

                // The dry-run check comes after the existence check, so in a dry run the store is
                // still queried but never written to.
                if (context.ImportCommitBehavior == ImportCommitBehavior.Rollback)
                {
                    systemLog.InfoFormat("     {0} skipped because dry-run selected", attachment.Key);
                    continue;
                            }

                var status = attachmentStore.Put(key, stream);
                systemLog.VerboseFormat("  " + status + " " + attachment.Key + " in attachment storage as " + key);
                // The status returned by Put is recorded under "Attachment" together with the
                // skipped counts above.
                context.Result.Increment(status, "Attachment");
            }
        }
    }
}
