/*
 * Exports the contents of a relational store into a directory tree of JSON files, script files,
 * attachments and, optionally, task logs. Export opens one read-committed transaction and records
 * an audit event. It then picks a full or partial data source from the configuration type, writes
 * each entity kind in a fixed sequence, commits, and logs the tallies. Every typed document goes
 * through WriteFile, which skips nulls, serializes with the configured JSON settings, replaces the
 * target file and then copies any attachments the document references. The transaction, dataSource
 * and result fields are set by Export and read by every helper, so the helpers only work during an
 * Export call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Octopus.Core;
using Octopus.Core.Configuration;
using Octopus.Core.Extensions;
using Octopus.Core.Model;
using Octopus.Core.Model.Artifacts;
using Octopus.Core.Model.Attachments;
using Octopus.Core.Model.Extensions;
using Octopus.Core.Model.Configuration;
using Octopus.Core.Model.Configuration.Server;
using Octopus.Core.Model.Events;
using Octopus.Core.Model.Features;
using Octopus.Core.Model.Installation;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Projects.ProjectTrigger;
using Octopus.Core.Model.Smtp;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Model.Subscriptions;
using Octopus.Core.Model.TagSets;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Model.Users;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Core.Properties;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Resources;
using Octopus.Core.Serialization.ExportModel;
using Octopus.Core.Validation;
using Octopus.Core.WebPortal;
using Octopus.Data.Model;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.Shared.Util;
using Octopus.Time;
using Octopus.Variables;
using Octopus.Variables.Special;
using Octopus.Versioning.Semver;

namespace Octopus.Migrator.Core.ExportProcess;

/// <summary>
/// All per-run state lives in mutable fields. Two concurrent Export calls on one instance would
/// share and overwrite the transaction, data source and result tally.
/// </summary>
public class ExportController
{
    /// <summary>
    /// Controls how WriteDocuments names each file. PreferName uses the document's Name when it
    /// implements INamed and the name is not null. PreferId always uses the Id. Server tasks,
    /// events and certificates are written with PreferId, and every other Write call uses the
    /// default.
    /// </summary>
    public enum ExportFileNameOption
    {
        PreferName,
        PreferId
    }

    /// <summary>
    /// These collaborators are supplied once through the constructor. Nothing in this class creates
    /// or disposes them.
    /// </summary>
    readonly ExporterConfiguration configuration;
    readonly IRawRelationalStore sourceStore;
    readonly IAttachmentStore attachmentStore;
    readonly IOctopusFileSystem fileSystem;
    readonly IClock clock;
    readonly IRawEventStore eventStore;
    readonly ISystemLog systemLog;
    readonly IOctopusPaths octopusPaths;
    /// <summary>
    /// Set at the start of each Export and disposed when it ends. Every Load, LoadRequired and
    /// Query in the helpers runs inside this one transaction.
    /// </summary>
    IRawRelationalTransaction transaction;
    /// <summary>
    /// Either the partial or the unfiltered source, as chosen by GetDataSource. Several writers
    /// call GetProjects on it again to resolve project folder names instead of receiving the
    /// project list.
    /// </summary>
    IExportDataSource dataSource;
    /// <summary>
    /// A fresh tally for each Export. Every writer adds its ReplaceStatus here under a noun,
    /// sometimes with a qualifier, and Export returns the tally.
    /// </summary>
    ExportResult result;

    /// <summary>
    /// Only stores its collaborators. No directory, database or file work happens until Export
    /// runs.
    /// </summary>
    public ExportController(ExporterConfiguration configuration, IRawRelationalStore sourceStore, IAttachmentStore attachmentStore, IOctopusFileSystem fileSystem, IClock clock, IOctopusPaths octopusPaths, IRawEventStore eventStore, ISystemLog systemLog)
    {
        this.configuration = configuration;
        this.sourceStore = sourceStore;
        this.attachmentStore = attachmentStore;
        this.fileSystem = fileSystem;
        this.clock = clock;
        this.octopusPaths = octopusPaths;
        this.eventStore = eventStore;
        this.systemLog = systemLog;
    }

    /// <summary>
    /// Runs the whole export in one pass and returns the tallies. PrepareDirectory runs before the
    /// transaction opens. The data source must exist before BuildEvent and before any writer uses
    /// it. Several writers have no catch (projects, tenants, library variable sets, templates), so
    /// an exception from one of them leaves Export before Commit is reached.
    /// </summary>
    public ExportResult Export()
    {
        // Logs the migrator's own assembly version. The server version stored in metadata.json
        // comes separately from OctopusApplication.
        var assemblyVersion = typeof(ExportResult).Assembly.GetInformationalVersion();
        systemLog.Info($"Migrator assembly version {assemblyVersion}");

        // Captures the machine name, the Version part of the parsed server version, and the local
        // time from the injected clock. The result is written to metadata.json at the export root.
        var serverMetadata = new ServerMetadata(Environment.MachineName, SemVerFactory.Parse(OctopusApplication.InformationalVersion, false).Version, clock.GetLocalTime());

        // Runs before the transaction opens, so no database work has started if preparing the
        // directory throws.
        PrepareDirectory();

        // The using declaration disposes the transaction when Export returns or throws. The same
        // object is kept in the field so every helper shares it. ReadCommitted lets each query see
        // data committed before it runs, but the queries do not share one frozen snapshot.
        using var t = this.transaction = sourceStore.BeginTransaction($"{nameof(ExportController)}.{nameof(Export)}", IsolationLevel.ReadCommitted);
        result = new ExportResult();

        // Must be assigned before BuildEvent and before the writers, since both read from it.
        dataSource = GetDataSource();

        // Stores the audit event in the open transaction. SaveChanges then flushes it before any
        // document file is written.
        eventStore.Store(transaction, BuildEvent(configuration, dataSource));

        transaction.DbContext.SaveChanges();

        // Fetched once and used twice: for the space-scoped event query and for the Space files.
        var spaces = dataSource.GetSpaces();

        // The metadata file sits directly in the export directory, outside any entity folder.
        WriteFile<ServerMetadata, string>(configuration.Directory, "metadata.json", serverMetadata);

        // Projects come first. Their files land under the Projects, Channels, ProjectTriggers and
        // Runbooks folders, keyed by the space.project segment from ProjectDirectory.
        WriteProjects(dataSource.GetProjects());
        Write("ProjectGroup", dataSource.GetProjectGroups());
        WriteCommunityActionTemplates(dataSource.GetCommunityActionTemplates());
        WriteLibraryVariableSets(dataSource.GetLibraryVariableSets());
        WriteActionTemplates(dataSource.GetActionTemplates());
        WriteActionTemplateVersions(dataSource.GetActionTemplateVersions());
        // Deployments, releases, runbook runs and runbook snapshots each resolve their project by
        // id. When an item's project is missing, First throws, and the writer's catch counts that
        // item as an error instead of ending the export.
        WriteDeployments(dataSource.GetDeployments());
        WriteReleases(dataSource.GetReleases());
        WriteRunbookRuns(dataSource.GetRunbookRuns());
        WriteRunbookSnapshots(dataSource.GetRunbookSnapshots());

        Write("Lifecycle", dataSource.GetLifecycles());
        Write("Environment", dataSource.GetEnvironments());
        Write("WorkerPool", dataSource.GetWorkerPools());
        Write("Feed", dataSource.GetFeeds());
        Write("Proxy", dataSource.GetProxies());

        WriteTenants(dataSource.GetTenants());

        // Tag sets are queried straight from the transaction, not the data source, so a partial
        // export still writes every tag set.
        Write("TagSet", transaction.Query<TagSet>().ToArray());
        Write("Machine", dataSource.GetMachines());
        Write("Worker", dataSource.GetWorkers());
        Write("Account", dataSource.GetSpaceAccounts());
        Write("MachinePolicy", dataSource.GetMachinePolicies());
        // PreferId names these files by Id rather than by name.
        Write("ServerTask", dataSource.GetServerTasks(), ExportFileNameOption.PreferId);
        Write("Event", dataSource.GetEventsInSpaces(spaces), ExportFileNameOption.PreferId);

        Write("Team", dataSource.GetTeams());
        Write("ScopedUserRole", dataSource.GetScopedUserRoles());
        // The explicit type arguments select the generic overload with UserId keys, matching the
        // IId<TKey> constraint that WriteFile carries.
        Write<User, UserId>("User", dataSource.GetUsers());
        Write("Subscriptions", dataSource.GetSubscriptions());

        Write("Space", spaces);
        Write("Certificate", dataSource.GetCertificates(), ExportFileNameOption.PreferId);

        Write("UserRole", dataSource.GetUserRoles());
        WriteApiKeys(dataSource.GetApiKeys());

        // The configuration writers each return early when nothing is found, so an absent record
        // is neither written nor counted.
        WriteCertificateConfig();
        WriteLicenseConfig();
        WriteSmtpConfig();
        WriteFeaturesConfig();
        WriteServerConfig();
        WriteWebConfig();

        // Extension settings are read with raw SQL rather than through the data source.
        WriteExtensionsConfig();

        // Task logs are copied only when IncludeTaskLogs is set.
        CopyActivityLogs();

        // Reached only when no earlier step threw. It commits the transaction that holds the saved
        // audit event.
        transaction.Commit();

        // The tallies are logged before they are returned to the caller.
        ReportStatistics(result, "Results of export");

        return result;
    }

    /// <summary>
    /// Makes sure the export directory exists. It then either purges the directory (when
    /// CleanDirectory is set) or just warns if it already holds files, because existing files may
    /// be replaced by or mixed with the new ones.
    /// </summary>
    void PrepareDirectory()
    {
        var directory = configuration.Directory;

        systemLog.InfoFormat("Exporting to '{0}'", directory);

        fileSystem.EnsureDirectoryExists(directory);

        if (configuration.CleanDirectory)
        {
            fileSystem.PurgeDirectory(configuration.Directory, CancellationToken.None, DeletionOptions.TryThreeTimes).AsSync();
        }
        else
        {
            if (!fileSystem.DirectoryIsEmpty(directory))
            {
                systemLog.Warn("Output directory is not empty, this may have unintended consequences");
            }
        }
    }

    /// <summary>
    /// Builds the completed-category audit event. For a partial configuration it names each
    /// exported project as a reference, and adds the release expression only when the source
    /// returns at least one release. For example, projects A and B with expression 2.* give
    /// "Exported copy of configuration for A B with releases matching 2.* to &lt;dir&gt;". A full
    /// export gives "Exported entire copy of configuration to &lt;dir&gt;". The configuration's
    /// ToString becomes the event details.
    /// </summary>
    static EventBuilder BuildEvent(ExporterConfiguration configuration, IExportDataSource source)
    {
        var eventBuilder = Event.Build(EventCategory.Completed);

        if (configuration is PartialExporterConfiguration partialExporterConfiguration)
        {
            eventBuilder.Append("Exported copy of configuration for ");
            // These project and release queries run here and again later when the writers fetch
            // the same data.
            foreach (var project in source.GetProjects())
            {
                eventBuilder.AppendReference(project.Name, project.Id).Append(" ");
            }

            var releases = source.GetReleases();
            if (releases.Any())
            {
                eventBuilder.Append("with releases matching " + partialExporterConfiguration.ReleaseExpression + " ");
            }
        }
        else
        {
            eventBuilder.Append("Exported entire copy of configuration ");
        }

        return eventBuilder.Append("to " + configuration.Directory)
            .WithDetails($"{configuration.ToString()}");
    }

    /// <summary>
    /// The runtime type of the configuration decides the filtering. A PartialExporterConfiguration
    /// gets a filtering source; any other configuration gets the unfiltered one. Both read through
    /// the current transaction, so this must run after the transaction is opened.
    /// </summary>
    IExportDataSource GetDataSource()
    {
        if (configuration is PartialExporterConfiguration partial)
        {
            return new PartialExportDataSource(transaction, partial, systemLog);
        }

        return new UnfilteredExportDataSource(transaction, systemLog);
    }

    /// <summary>
    /// For each project, writes the project, its variable set and its deployment process into
    /// Projects/&lt;space.project&gt;, then its channels, triggers and runbooks. The variable set
    /// and process ids are derived from the project id and loaded with LoadRequired. This loop has
    /// no catch, so an exception for one project ends the whole export.
    /// </summary>
    void WriteProjects(IEnumerable<Project> projects)
    {
        foreach (var project in projects)
        {
            var projectDirectoryName = ProjectDirectory(project);
            // Example: project WebApp in space Spaces-1 gives Projects/Spaces-1.WebApp. That
            // folder holds WebApp.json, WebApp-VariableSet.json and WebApp-DeploymentProcess.json.
            var basePath = Path.Combine(configuration.Directory, "Projects", projectDirectoryName);

            // Save the project
            var projectReplaceStatus = WriteFile<Project, string>(basePath, $"{project.Name}.json", project);
            result.Increment(projectReplaceStatus, "Project");

            // Save the variables
            var variableSetForProject = transaction.LoadRequired<VariableSet, VariableSetIdentifier>(VariableSetDatabaseId.DeriveFromProjectId(project.Id.ToProjectId()));
            var variableSetStatus = WriteFile<VariableSet, VariableSetIdentifier>(basePath, $"{project.Name}-VariableSet.json", variableSetForProject);
            result.Increment(variableSetStatus, "VariableSet", "Project");

            // Save the deployment process
            var deploymentProcess = transaction.LoadRequired<DeploymentProcess, DeploymentProcessIdentifier>(DeploymentProcessDatabaseId.DeriveFromProjectId(project.Id.ToProjectId()));
            // Must run before the process is serialized. In ExtractToFiles mode it rewrites script
            // properties on this in-memory object, and the JSON written next reflects those file
            // names.
            ProcessInlineScripts(project, deploymentProcess, basePath, configuration.InlineScriptHandling);
            var deploymentStatus = WriteFile<DeploymentProcess, DeploymentProcessIdentifier>(basePath, $"{project.Name}-DeploymentProcess.json", deploymentProcess);
            result.Increment(deploymentStatus, "DeploymentProcess", "Project");

            // Store channels
            WriteChannels(project);

            // Save project triggers
            WriteProjectTriggers(project);

            // Save runbooks
            WriteRunbooks(project);
        }
    }

    /// <summary>
    /// Writes each action's main inline script and any custom scripts as separate files next to the
    /// process JSON. LeaveInline writes nothing. ExtractToFiles also replaces each script property
    /// with the script's file name, so the JSON points at the file. Any other mode writes the files
    /// but keeps the scripts inline in the JSON. In ExtractToFiles mode the property is replaced
    /// whether or not WriteScript actually wrote a file.
    /// </summary>
    void ProcessInlineScripts(Project project, IProcess process, string directoryPath, ExporterConfiguration.InlineScriptBehaviour inlineScriptHandling)
    {
        if (inlineScriptHandling == ExporterConfiguration.InlineScriptBehaviour.LeaveInline) return;

        foreach (var step in process.Steps)
        {
            foreach (var action in step.Actions)
            {
                // Example: project WebApp, step Deploy and action Run give the prefix "WebApp -
                // Deploy - Run". The main script then becomes "WebApp - Deploy - Run - Script"
                // plus the syntax extension.
                var nameSuffix = $"{project.Name} - {step.Name} - {action.Name}";

                var scriptBody = SpecialVariables.Action.Script.ScriptBody;
                // PowerShell is the default unless the action carries a Syntax property. Only the
                // main script takes its extension from this syntax.
                var scriptSyntax = ScriptSyntaxMeta.PowerShell;
                if (action.Properties.TryGetValue(SpecialVariables.Action.Script.Syntax, out var syntax))
                {
                    scriptSyntax = ScriptSyntaxMeta.FromName(syntax.Value);
                }

                var extension = "." + scriptSyntax.Extension;

                if (action.Properties.TryGetValue(scriptBody, out var inlineScript))
                {
                    var fileName = $"{nameSuffix} - Script{extension}";
                    WriteScript(directoryPath, fileName, inlineScript.Value);

                    if (inlineScriptHandling == ExporterConfiguration.InlineScriptBehaviour.ExtractToFiles)
                    {
                        action.Properties[scriptBody] = new PropertyValue(fileName);
                    }
                }

                // ToArray copies the matching pairs first, so the loop below can reassign entries
                // in action.Properties without changing the sequence it is walking.
                var customScriptPairs = action.Properties.Where(a => a.Key.StartsWith(SpecialVariables.Action.CustomScripts.Prefix)).ToArray();

                foreach (var customScriptPair in customScriptPairs)
                {
                    var key = customScriptPair.Key;
                    var inlineCustomScript = customScriptPair.Value;

                    // Replace removes the prefix wherever it occurs in the key. No extension is
                    // added, so the remaining text is used as given: a key made of the prefix
                    // followed by PreDeploy.ps1 yields "WebApp - Deploy - Run - PreDeploy.ps1".
                    var scriptName = key.Replace(SpecialVariables.Action.CustomScripts.Prefix, "");

                    var fileName = $"{nameSuffix} - {scriptName}";
                    WriteScript(directoryPath, fileName, inlineCustomScript.Value);

                    if (inlineScriptHandling == ExporterConfiguration.InlineScriptBehaviour.ExtractToFiles)
                    {
                        action.Properties[key] = new PropertyValue(fileName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes each of the project's triggers to ProjectTriggers/&lt;space.project&gt;/&lt;trigger
    /// name&gt;.json. Each trigger has its own catch, so one failure is logged and tallied as an
    /// error while the rest continue.
    /// </summary>
    void WriteProjectTriggers(Project project)
    {
        foreach (var projectTrigger in transaction.Query<ProjectTrigger>().Where(t => t.ProjectId == project.Id.ToProjectId()).ToArray())
        {
            try
            {
                systemLog.VerboseFormat("Writing project trigger {0}", projectTrigger.Id);
                var projectDirectoryName = ProjectDirectory(project);
                var path = Path.Combine(configuration.Directory, "ProjectTriggers", projectDirectoryName);
                var filename = PathSegmentValidator.MakeValid($"{projectTrigger.Name}.json");
                var status = WriteFile<ProjectTrigger, string>(path, filename, projectTrigger);
                result.Increment(status, "ProjectTrigger", "Project");
            }
            catch (Exception ex)
            {
                result.Increment(ReplaceStatus.Error, "Could not write project trigger");
                systemLog.Error(ex, $"Could not write project trigger {projectTrigger.Id}");
            }
        }
    }

    /// <summary>
    /// Writes each runbook and its process into Runbooks/&lt;space.project&gt;. The process is
    /// loaded by the runbook's RunbookProcessId and passed through ProcessInlineScripts first, so
    /// extracted scripts land in the same folder. A failure for one runbook is logged, tallied as
    /// an error and skipped.
    /// </summary>
    void WriteRunbooks(Project project)
    {
        foreach (var runbook in transaction.Query<Runbook>().Where(book => book.ProjectId == project.Id.ToProjectId()).ToArray())
        {
            try
            {
                systemLog.VerboseFormat("Writing runbook {0}", runbook.Id);

                var projectDirectoryName = ProjectDirectory(project);
                var path = Path.Combine(configuration.Directory, "Runbooks", projectDirectoryName);
                var filename = PathSegmentValidator.MakeValid($"{runbook.Name}.json");
                var status = WriteFile<Runbook, RunbookIdentifier>(path, filename, runbook);
                result.Increment(status, "Runbooks", "Project");

                // Save the runbook process
                var runbookProcess = transaction.LoadRequired<RunbookProcess, RunbookProcessIdentifier>(new RunbookProcessDatabaseId(runbook.RunbookProcessId));
                ProcessInlineScripts(project, runbookProcess, path, configuration.InlineScriptHandling);
                var runbookStatus = WriteFile<RunbookProcess, RunbookProcessIdentifier>(path, $"{runbook.Name}-RunbookProcess.json", runbookProcess);
                result.Increment(runbookStatus, "RunbookProcess", "Runbook");
            }
            catch (Exception ex)
            {
                result.Increment(ReplaceStatus.Error, "Could not write runbook");
                systemLog.Error(ex, $"Could not write runbook {runbook.Id}");
            }
        }
    }

    /// <summary>
    /// Writes each deployment to Deployments/&lt;space.project&gt;/&lt;deployment
    /// id&gt;/deployment.json, with its variable-set and process snapshots in the same folder.
    /// Projects are loaded once before the loop. An exception from any step, including a missing
    /// project, is caught per deployment.
    /// </summary>
    void WriteDeployments(IEnumerable<Deployment> deployments)
    {
        var projects = dataSource.GetProjects().ToList();

        foreach (var deployment in deployments)
        {
            try
            {
                var project = projects.First(p => p.Id.ToProjectId() == deployment.ProjectId);
                var projectDirectory = ProjectDirectory(project);
                var path = Path.Combine(
                    configuration.Directory,
                    "Deployments",
                    projectDirectory,
                    deployment.Id.ToString());
                var deploymentReplaceStatus = WriteFile<Deployment, DeploymentId>(path, "deployment.json", deployment);
                result.Increment(deploymentReplaceStatus, "Deployment");

                WriteVariableSetSnapshotForDeployment(deployment, path);
                WriteDeploymentProcessSnapshot(deployment, path);
            }
            catch (Exception ex)
            {
                result.Increment(ReplaceStatus.Error, "Could not write deployment");
                systemLog.Error(ex, "Could not write deployment " + deployment.Id);
            }
        }
    }

    /// <summary>
    /// Mirrors WriteDeployments for runbook runs, using RunbookRuns/&lt;space.project&gt;/&lt;run
    /// id&gt;/runbook-runs.json plus the run's manifest variable set and frozen runbook process.
    /// </summary>
    void WriteRunbookRuns(IEnumerable<RunbookRun> runbookRuns)
    {
        var projects = dataSource.GetProjects().ToList();

        foreach (var runbookRun in runbookRuns)
        {
            try
            {
                var project = projects.First(p => p.Id.ToProjectId() == runbookRun.ProjectId);
                var projectDirectory = ProjectDirectory(project);
                var path = Path.Combine(
                    configuration.Directory,
                    "RunbookRuns",
                    projectDirectory,
                    runbookRun.Id);
                var runbookRunReplaceStatus = WriteFile<RunbookRun, string>(path, "runbook-runs.json", runbookRun);
                result.Increment(runbookRunReplaceStatus, "RunbookRun");

                WriteVariableSetSnapshotForRunbookRun(runbookRun, path);
                WriteRunbookProcessSnapshot(runbookRun, path);
            }
            catch (Exception ex)
            {
                result.Increment(ReplaceStatus.Error, "Could not write runbook run");
                systemLog.Error(ex, "Could not write runbook run " + runbookRun.Id);
            }
        }
    }

    /// <summary>
    /// Uses Load rather than LoadRequired. If it returns null, WriteFile returns SkippedNull and
    /// that status is still tallied.
    /// </summary>
    void WriteDeploymentProcessSnapshot(Deployment deployment, string directoryPath)
    {
        var deploymentProcess = transaction.Load<DeploymentProcess, DeploymentProcessIdentifier>(new DeploymentProcessDatabaseId(deployment.DeploymentProcessId));
        const string snapshotFileName = "deployment-process-snapshot.json";
        var status = WriteFile<DeploymentProcess, DeploymentProcessIdentifier>(directoryPath, snapshotFileName, deploymentProcess);
        result.Increment(status, "DeploymentProcess", "DeploymentSnapshot");
    }

    /// <summary>
    /// Follows the same null handling as the deployment process snapshot: a missing process is
    /// tallied as SkippedNull.
    /// </summary>
    void WriteRunbookProcessSnapshot(RunbookRun runbookRun, string directoryPath)
    {
        var runbookProcess = transaction.Load<RunbookProcess, RunbookProcessIdentifier>(new RunbookProcessDatabaseId(runbookRun.FrozenRunbookProcessId));
        const string snapshotFileName = "runbook-process-snapshot.json";
        var status = WriteFile<RunbookProcess, RunbookProcessIdentifier>(directoryPath, snapshotFileName, runbookProcess);
        result.Increment(status, "RunbookProcess", "RunbookRun");
    }

    /// <summary>
    /// A missing snapshot returns before WriteFile, so unlike the process snapshot nothing is
    /// tallied for it.
    /// </summary>
    void WriteVariableSetSnapshotForDeployment(Deployment deployment, string directoryPath)
    {
        var variableSetSnapshot = transaction.Load<VariableSet, VariableSetIdentifier>(new VariableSetDatabaseId(deployment.ManifestVariableSetId));
        if (variableSetSnapshot == null)
        {
            return;
        }

        var status = WriteFile<VariableSet, VariableSetIdentifier>(directoryPath, "variable-set-snapshot.json", variableSetSnapshot);
        result.Increment(status, "VariableSet", "DeploymentSnapshot");
    }

    /// <summary>
    /// Behaves like the deployment version: a null snapshot returns early and nothing is tallied.
    /// </summary>
    void WriteVariableSetSnapshotForRunbookRun(RunbookRun runbookRun, string directoryPath)
    {
        var variableSetSnapshot = transaction.Load<VariableSet, VariableSetIdentifier>(new VariableSetDatabaseId(runbookRun.ManifestVariableSetId));
        if (variableSetSnapshot == null)
        {
            return;
        }

        var status = WriteFile<VariableSet, VariableSetIdentifier>(directoryPath, "variable-set-snapshot.json", variableSetSnapshot);
        result.Increment(status, "VariableSet", "RunbookRun");
    }

    /// <summary>
    /// Writes each release into Releases/&lt;space.project&gt;/&lt;channel&gt;/&lt;version&gt; with
    /// release.json and its two snapshots. For example, release 1.2.0 on channel Default of WebApp
    /// in Spaces-1 goes to Releases/Spaces-1.WebApp/Default/1.2.0. Projects and every channel are
    /// loaded once before the loop. A release whose project or channel is missing throws in First
    /// and is tallied as an error.
    /// </summary>
    void WriteReleases(IEnumerable<Release> releases)
    {
        var projects = dataSource.GetProjects().ToList();
        var channels = transaction.Query<Channel>().ToList();

        foreach (var release in releases)
        {
            try
            {
                systemLog.VerboseFormat("Writing release {0}", release.Id);

                var project = projects.First(p => p.Id.ToProjectId() == release.ProjectId);
                var channel = channels.First(c => c.Id.ToChannelId() == release.ChannelId);

                var projectName = ProjectDirectory(project);
                var channelName = PathSegmentValidator.MakeValid(channel.Name);

                var path = Path.Combine(
                    configuration.Directory,
                    "Releases",
                    projectName,
                    channelName,
                    release.Version);

                var releaseStatus = WriteFile<Release, ReleaseId>(path, "release.json", release);
                result.Increment(releaseStatus, "Release");

                WriteVariableSetSnapshotForRelease(release, path);
                WriteDeploymentProcessSnapshot(release, path);
            }
            catch (Exception ex)
            {
                result.Increment(ReplaceStatus.Error, "Could not write Release");
                systemLog.Error(ex, "Could not write release " + release.Id);
            }
        }
    }

    /// <summary>
    /// Writes each runbook snapshot to RunbookSnapshots/&lt;space.project&gt;/&lt;snapshot
    /// name&gt;/runbook-snapshot.json, with its variable-set and process snapshots alongside.
    /// Failures are caught and tallied per snapshot.
    /// </summary>
    void WriteRunbookSnapshots(IEnumerable<RunbookSnapshot> runbookSnapshots)
    {
        var projects = dataSource.GetProjects().ToList();

        foreach (var runbookSnapshot in runbookSnapshots)
        {
            try
            {
                systemLog.VerboseFormat("Writing runbook snapshot {0}", runbookSnapshot.Id);

                var project = projects.First(p => p.Id.ToProjectId() == runbookSnapshot.ProjectId);

                var projectName = ProjectDirectory(project);

                var path = Path.Combine(
                    configuration.Directory,
                    "RunbookSnapshots",
                    projectName,
                    runbookSnapshot.Name);

                var runbookSnapshotStatus = WriteFile<RunbookSnapshot, string>(path, "runbook-snapshot.json", runbookSnapshot);
                result.Increment(runbookSnapshotStatus, "RunbookSnapshot");

                WriteVariableSetSnapshotForRunbookSnapshot(runbookSnapshot, path);
                WriteRunbookProcessSnapshot(runbookSnapshot, path);
            }
            catch (Exception ex)
            {
                result.Increment(ReplaceStatus.Error, "Could not write RunbookSnapshot");
                systemLog.Error(ex, "Could not write runbook snapshot " + runbookSnapshot.Id);
            }
        }
    }

    /// <summary>
    /// Unlike the Deployment overload, this overload passes the release's snapshot id straight to
    /// Load. A null result is tallied as SkippedNull.
    /// </summary>
    void WriteDeploymentProcessSnapshot(Release release, string directoryPath)
    {
        systemLog.VerboseFormat("  Writing deployment process snapshots for release {0}", release.Id);
        var deploymentProcess = transaction.Load<DeploymentProcess, DeploymentProcessIdentifier>(release.ProjectDeploymentProcessSnapshotId);
        const string snapshotFileName = "deployment-process-snapshot.json";
        var status = WriteFile<DeploymentProcess, DeploymentProcessIdentifier>(directoryPath, snapshotFileName, deploymentProcess);
        result.Increment(status, "DeploymentProcess", "ReleaseSnapshot");
    }

    /// <summary>
    /// Loads by the snapshot's FrozenRunbookProcessId and writes next to runbook-snapshot.json.
    /// </summary>
    void WriteRunbookProcessSnapshot(RunbookSnapshot runbookSnapshot, string directoryPath)
    {
        systemLog.VerboseFormat("  Writing runbook process snapshot for runbook snapshot {0}", runbookSnapshot.Id);
        var runbookProcess = transaction.Load<RunbookProcess, RunbookProcessIdentifier>(runbookSnapshot.FrozenRunbookProcessId);
        const string snapshotFileName = "runbook-process-snapshot.json";
        var status = WriteFile<RunbookProcess, RunbookProcessIdentifier>(directoryPath, snapshotFileName, runbookProcess);
        result.Increment(status, "RunbookProcess", "RunbookSnapshot");
    }

    /// <summary>
    /// Writes the project variable-set snapshot beside release.json. It then writes each referenced
    /// library variable set snapshot, paired with its library variable set document, into a folder
    /// that all releases of the project share.
    /// </summary>
    void WriteVariableSetSnapshotForRelease(Release release, string directoryPath)
    {
        systemLog.VerboseFormat("  Writing variable set snapshots for release {0}", release.Id);

        var variableSetSnapshot = transaction.Load<VariableSet, VariableSetIdentifier>(new VariableSetDatabaseId(release.ProjectVariableSetSnapshotId));
        var status = WriteFile<VariableSet, VariableSetIdentifier>(directoryPath, "variable-set-snapshot.json", variableSetSnapshot);
        result.Increment(status, "VariableSet", "ProjectReleaseSnapshot");

        // Going up two levels from Releases/<project>/<channel>/<version> gives
        // Releases/<project>, so the shared folder is
        // Releases/<project>/LibraryVariableSetSnapshots.
        var libraryDirectoryPath = Path.Combine(directoryPath, "..", "..", "LibraryVariableSetSnapshots");

        // Does the project reference a library variable set? If so, include the snapshots too.
        foreach (var librarySnapshot in release.LibraryVariableSetSnapshots)
        {
            try
            {
                // Both ids are checked before skipping, so a reference missing both is logged and
                // tallied twice. Nothing is loaded for an invalid reference.
                var invalid = false;
                if (string.IsNullOrEmpty(librarySnapshot.VariableSetSnapshotId))
                {
                    result.Increment(ReplaceStatus.Error, "Missing VariableSetSnapshotId");
                    systemLog.ErrorFormat("Missing variable set id in snapshot for " + release.Id);
                    invalid = true;
                }

                if (string.IsNullOrEmpty(librarySnapshot.LibraryVariableSetId))
                {
                    result.Increment(ReplaceStatus.Error, "Missing LibraryVariableSetId");
                    systemLog.ErrorFormat("Missing library variable set id in snapshot for " + release.Id);
                    invalid = true;
                }

                if(invalid)
                    continue;
                
                // If either Load returns null, reading Version or Name below throws, and the catch
                // tallies this reference as an error.
                var libraryVarSetSnapshot =
                    transaction.Load<VariableSet, VariableSetIdentifier>(new VariableSetDatabaseId(librarySnapshot.VariableSetSnapshotId));

                var libraryVarSet = transaction.Load<LibraryVariableSet>(librarySnapshot.LibraryVariableSetId);

                // Example: library Shared at snapshot version 3 gives
                // Shared-variable-set-snapshot-v3.json and
                // Shared-libraryvariable-set-snapshot-v3.json. Releases that reference the same
                // version write the same two files again.
                var versionNumber = libraryVarSetSnapshot.Version;
                var libraryName = libraryVarSet.Name;
                var filename = libraryName + "-variable-set-snapshot-v" + versionNumber + ".json";
                var filenameForLibraryVarSet = libraryName + "-libraryvariable-set-snapshot-v" + versionNumber + ".json";
                var snapshotStatus = WriteFile<VariableSet, VariableSetIdentifier>(libraryDirectoryPath, filename, libraryVarSetSnapshot);
                var libraryVarSetStatus = WriteFile<LibraryVariableSet, string>(libraryDirectoryPath, filenameForLibraryVarSet, libraryVarSet);
                result.Increment(snapshotStatus, "VariableSet", "LibraryReleaseSnapshot");
            }
            catch (Exception ex)
            {
                result.Increment(ReplaceStatus.Error, "Could not write VariableSetSnapshot for Release");
                systemLog.Error(ex, "Could not write library variableset snapshot for " + release.Id);
            }
        }
    }

    /// <summary>
    /// Follows the release version, with snapshots frozen on the runbook snapshot and a different
    /// folder depth for library snapshots.
    /// </summary>
    void WriteVariableSetSnapshotForRunbookSnapshot(RunbookSnapshot runbookSnapshot, string directoryPath)
    {
        systemLog.VerboseFormat("  Writing variable set snapshots for runbook snapshot {0}", runbookSnapshot.Id);

        var projectVariableSetSnapshot = transaction.Load<VariableSet, VariableSetIdentifier>(new VariableSetDatabaseId(runbookSnapshot.FrozenProjectVariableSetId));
        var status = WriteFile<VariableSet, VariableSetIdentifier>(directoryPath, "variable-set-snapshot.json", projectVariableSetSnapshot);
        result.Increment(status, "VariableSet", "RunbookSnapshot");

        // Going up one level from RunbookSnapshots/<project>/<name> gives
        // RunbookSnapshots/<project>/LibraryVariableSetSnapshots, shared by every snapshot of that
        // project.
        var libraryDirectoryPath = Path.Combine(directoryPath, "..", "LibraryVariableSetSnapshots");

        // Does the project reference a library variable set? If so, include the snapshots too.
        foreach (var librarySnapshot in runbookSnapshot.LibraryVariableSetSnapshots)
        {
            try
            {
                var invalid = false;
                if (string.IsNullOrEmpty(librarySnapshot.VariableSetSnapshotId))
                {
                    result.Increment(ReplaceStatus.Error, "Missing VariableSetSnapshotId");
                    systemLog.ErrorFormat("Missing variable set id in snapshot for " + runbookSnapshot.Id);
                    invalid = true;
                }

                if (string.IsNullOrEmpty(librarySnapshot.LibraryVariableSetId))
                {
                    result.Increment(ReplaceStatus.Error, "Missing LibraryVariableSetId");
                    systemLog.ErrorFormat("Missing library variable set id in snapshot for " + runbookSnapshot.Id);
                    invalid = true;
                }

                if(invalid)
                    continue;
                
                var libraryVarSetSnapshot =
                    transaction.Load<VariableSet, VariableSetIdentifier>(new VariableSetDatabaseId(librarySnapshot.VariableSetSnapshotId));

                var libraryVarSet = transaction.Load<LibraryVariableSet>(librarySnapshot.LibraryVariableSetId);

                var versionNumber = libraryVarSetSnapshot.Version;
                var libraryName = libraryVarSet.Name;
                var filename = libraryName + "-variable-set-snapshot-v" + versionNumber + ".json";
                var filenameForLibraryVarSet = libraryName + "-libraryvariable-set-snapshot-v" + versionNumber + ".json";
                var snapshotStatus = WriteFile<VariableSet, VariableSetIdentifier>(libraryDirectoryPath, filename, libraryVarSetSnapshot);
                var libraryVarSetStatus = WriteFile<LibraryVariableSet, string>(libraryDirectoryPath, filenameForLibraryVarSet, libraryVarSet);
                result.Increment(snapshotStatus, "VariableSet", "RunbookSnapshotFromLibrary");
            }
            catch (Exception ex)
            {
                result.Increment(ReplaceStatus.Error, "Could not write VariableSetSnapshot for RunbookSnapshot");
                systemLog.Error(ex, "Could not write library variableset snapshot for " + runbookSnapshot.Id);
            }
        }
    }

    /// <summary>
    /// WriteDocuments is lazy, so this loop is what actually writes the files. Each status is
    /// tallied under singularNoun.
    /// </summary>
    protected void Write(string singularNoun, IEnumerable<IId> documents, ExportFileNameOption fileNameOption = ExportFileNameOption.PreferName)
    {
        foreach (var writeDocument in WriteDocuments<IId, string>(singularNoun, documents, fileNameOption))
        {
            result.Increment(writeDocument, singularNoun);
        }
    }

    /// <summary>
    /// Write the documents to the file system
    /// </summary>
    /// <typeparam name="TDocument">The document type</typeparam>
    /// <param name="singularNoun">The name of the item in the directory. This matches the server's restore directory.</param>
    /// <param name="documents">The documents to write</param>
    protected void Write<TDocument, TKey>(string singularNoun, IEnumerable<TDocument> documents, ExportFileNameOption fileNameOption = ExportFileNameOption.PreferName)
        where TDocument : class, IId<TKey>
    {
        // Enumerating the sequence performs the writes. Each status is tallied under the same noun
        // that names the folder.
        foreach (var replaceStatus in WriteDocuments<TDocument, TKey>(singularNoun, documents, fileNameOption))
        {
            result.Increment(replaceStatus, singularNoun);
        }
    }

    /// <summary>
    /// Writes the project's channels to Channels/&lt;space.project&gt;/&lt;channel name&gt;.json,
    /// with a catch for each channel. Unlike the other per-project files, these are tallied under
    /// Channel alone, with no Project qualifier.
    /// </summary>
    protected void WriteChannels(Project project)
    {
        var channels = transaction.Query<Channel>();

        foreach (var channel in channels.Where(c => c.ProjectId == project.Id.ToProjectId()).ToArray())
        {
            try
            {
                systemLog.VerboseFormat("Writing channel {0}", channel.Id);

                var projectDirectoryName = ProjectDirectory(project);
                var path = Path.Combine(configuration.Directory, "Channels", projectDirectoryName);
                var filename = PathSegmentValidator.MakeValid($"{channel.Name}.json");
                var status = WriteFile<Channel, string>(path, filename, channel);
                result.Increment(status, "Channel");
            }
            catch (Exception ex)
            {
                result.Increment(ReplaceStatus.Error, "Could not write Channel");
                systemLog.Error(ex, $"Could not write channel {channel.Id}");
            }
        }
    }

    /// <summary>
    /// Prefixes a segment with the space id and a dot: Spaces-1 and WebApp give Spaces-1.WebApp. A
    /// null SpaceId interpolates as an empty string and leaves ".WebApp". WriteDocuments instead
    /// falls back to the system partition key.
    /// </summary>
    string WithSpaceId(IMayHaveSpace doc, string path)
    {
        return $"{doc.SpaceId}.{path}";
    }

    /// <summary>
    /// Gives one folder name per project, so files, channels, triggers, runbooks, releases and
    /// deployments for a project all sit under the same space.name segment.
    /// </summary>
    string ProjectDirectory(Project project)
    {
        return WithSpaceId(project, PathSegmentValidator.MakeValid(project.Name));
    }

    /// <summary>
    /// Each tenant gets Tenants/&lt;space.tenant&gt; holding &lt;name&gt;.json and one
    /// &lt;name&gt;-variables-&lt;variable id&gt;.json for each tenant variable from the data
    /// source. There is no catch, so an exception ends the export.
    /// </summary>
    void WriteTenants(IEnumerable<Tenant> tenants)
    {
        foreach (var tenant in tenants)
        {
            var path = Path.Combine(configuration.Directory, "Tenants", WithSpaceId(tenant, PathSegmentValidator.MakeValid(tenant.Name)));
            var tenantReplaceStatus = WriteFile<Tenant, string>(path, tenant.Name + ".json", tenant);
            result.Increment(tenantReplaceStatus, "Tenant");

            var tenantVariables = dataSource.GetTenantVariables(tenant.Id.ToTenantId());
            foreach (var tenantVariable in tenantVariables)
            {
                var tenantVariablesReplaceStatus = WriteFile<TenantVariable, string>(path, tenant.Name + "-variables-" + tenantVariable.Id + ".json", tenantVariable);
                result.Increment(tenantVariablesReplaceStatus, "TenantVariable");
            }
        }
    }

    /// <summary>
    /// Community templates are written flat in one folder, named by template name only with no
    /// space prefix.
    /// </summary>
    void WriteCommunityActionTemplates(IEnumerable<CommunityActionTemplate> communityActionTemplates)
    {
        var path = Path.Combine(configuration.Directory, "CommunityActionTemplates");

        foreach (var communityActionTemplate in communityActionTemplates)
        {
            var communityActionTemplatesReplaceStatus = WriteFile<CommunityActionTemplate, string>(path, communityActionTemplate.Name + ".json", communityActionTemplate);
            result.Increment(communityActionTemplatesReplaceStatus, "CommunityActionStepTemplate");
        }
    }

    /// <summary>
    /// Writes each library variable set, plus the variable set it owns (loaded with LoadRequired by
    /// VariableSetId), side by side in LibraryVariableSets under names of the form
    /// &lt;space&gt;.&lt;name&gt;. The name is trimmed only for the library set's own file.
    /// </summary>
    void WriteLibraryVariableSets(IEnumerable<LibraryVariableSet> libraryVariableSets)
    {
        var path = Path.Combine(configuration.Directory, "LibraryVariableSets");

        foreach (var libraryVariableSet in libraryVariableSets)
        {
            var variableSet = transaction.LoadRequired<VariableSet, VariableSetIdentifier>(new VariableSetDatabaseId(libraryVariableSet.VariableSetId));

            var libraryVariableSetReplaceStatus = WriteFile<LibraryVariableSet, string>(path, $"{WithSpaceId(libraryVariableSet, libraryVariableSet.Name.Trim())}.json", libraryVariableSet);
            result.Increment(libraryVariableSetReplaceStatus, "LibraryVariableSet");

            var variableSetReplaceStatus = WriteFile<VariableSet, VariableSetIdentifier>(path, $"{WithSpaceId(libraryVariableSet, libraryVariableSet.Name)}-VariableSet.json", variableSet);
            result.Increment(variableSetReplaceStatus, "VariableSet", "Library");
        }
    }

    /// <summary>
    /// Written flat into ActionTemplates, named &lt;space&gt;.&lt;template name&gt;.json.
    /// </summary>
    void WriteActionTemplates(IEnumerable<ActionTemplate> actionTemplates)
    {
        var path = Path.Combine(configuration.Directory, "ActionTemplates");

        foreach (var actionTemplate in actionTemplates)
        {
            var actionTemplateReplaceStatus = WriteFile<ActionTemplate, string>(path, $"{WithSpaceId(actionTemplate, actionTemplate.Name)}.json", actionTemplate);
            result.Increment(actionTemplateReplaceStatus, "ActionTemplate");
        }
    }

    /// <summary>
    /// Each template gets its own folder, ActionTemplateVersions/&lt;space.name&gt;, with one file
    /// per version; version 4 gives 4.json.
    /// </summary>
    void WriteActionTemplateVersions(IEnumerable<ActionTemplateVersion> actionTemplateVersions)
    {
        foreach (var actionTemplateVersion in actionTemplateVersions)
        {
            var name = WithSpaceId(actionTemplateVersion, PathSegmentValidator.MakeValid(actionTemplateVersion.Name));

            var path = Path.Combine(
                configuration.Directory,
                "ActionTemplateVersions",
                name);

            var status = WriteFile<ActionTemplateVersion, string>(path, $"{actionTemplateVersion.Version}" + ".json", actionTemplateVersion);
            result.Increment(status, "ActionTemplateVersion");
        }
    }

    /// <summary>
    /// Copies the server's task log directory only when IncludeTaskLogs is set.
    /// </summary>
    void CopyActivityLogs()
    {
        if (configuration.IncludeTaskLogs)
        {
            CopyLogsDirectory(octopusPaths.TaskLogDirectory);
        }
    }

    /// <summary>
    /// Writes each certificate configuration to Configuration/&lt;id&gt;.json. The loop variable
    /// shadows the field, so the directory is read through this.configuration.
    /// </summary>
    void WriteCertificateConfig()
    {
        var configurations = dataSource.GetCertificateConfiguration().ToList();
        if (configurations.Count == 0) return;

        systemLog.Verbose("Writing Certificate Configuration");
        foreach (var configuration in configurations)
        {
            var replaceStatus = WriteFile<CertificateConfiguration, string>(Path.Combine(this.configuration.Directory, "Configuration"), configuration.Id + ".json", configuration);
            result.Increment(replaceStatus, "CertificateConfiguration");
        }
    }

    /// <summary>
    /// A null license means there is nothing to export; no file is written and nothing is tallied.
    /// </summary>
    void WriteLicenseConfig()
    {
        var license = dataSource.GetLicense();
        if (license == null) return;

        systemLog.Verbose("Writing license");

        var replaceStatus = WriteFile<License, string>(Path.Combine(configuration.Directory, "Configuration"), "license.json", license);
        result.Increment(replaceStatus, "License");
    }

    /// <summary>
    /// A null SMTP configuration is skipped entirely and not tallied.
    /// </summary>
    void WriteSmtpConfig()
    {
        var smtpConfig = dataSource.GetSmtpConfiguration();
        if (smtpConfig == null) return;

        systemLog.Verbose("Writing smtp config");

        var replaceStatus = WriteFile<SmtpConfiguration, string>(Path.Combine(configuration.Directory, "Configuration"), "smtp.json", smtpConfig);
        result.Increment(replaceStatus, "SmtpConfiguration");
    }

    /// <summary>
    /// API keys are written to an ApiKeys folder, named by Id only with no space prefix.
    /// </summary>
    void WriteApiKeys(IEnumerable<ApiKey> documents)
    {
        const string type = "ApiKeys";
        var path = Path.Combine(configuration.Directory, type);
        foreach (var document in documents)
        {
            var filename = document.Id + ".json";
            var replaceStatus = WriteFile<ApiKey, string>(path, filename, document);
            result.Increment(replaceStatus, "ApiKey");
        }
    }

    /// <summary>
    /// The features, server and web portal singletons are loaded by fixed id straight from the
    /// transaction, so a partial export includes them as well. A null result skips the write.
    /// </summary>
    void WriteFeaturesConfig()
    {
        var featuresConfiguration = transaction.Load<FeaturesConfiguration>(FeaturesConfiguration.SingletonId);
        if (featuresConfiguration == null) return;

        systemLog.Verbose("Writing features config");

        var replaceStatus = WriteFile<FeaturesConfiguration, string>(Path.Combine(configuration.Directory, "Configuration"), "features.json", featuresConfiguration);
        result.Increment(replaceStatus, "FeaturesConfiguration");
    }

    /// <summary>
    /// Written to Configuration/server.json when the singleton exists.
    /// </summary>
    void WriteServerConfig()
    {
        var serverConfiguration = transaction.Load<ServerConfiguration>(ServerConfiguration.SingletonId);
        if (serverConfiguration == null) return;

        systemLog.Verbose("Writing server config");

        var replaceStatus = WriteFile<ServerConfiguration, string>(Path.Combine(configuration.Directory, "Configuration"), "server.json", serverConfiguration);
        result.Increment(replaceStatus, "ServerConfiguration");
    }

    /// <summary>
    /// Written to Configuration/webportal.json when the singleton exists.
    /// </summary>
    void WriteWebConfig()
    {
        var webPortalConfiguration = transaction.Load<WebPortalConfiguration>(WebPortalConfiguration.SingletonId);
        if (webPortalConfiguration == null) return;

        systemLog.Verbose("Writing web portal config");

        var replaceStatus = WriteFile<WebPortalConfiguration, string>(Path.Combine(configuration.Directory, "Configuration"), "webportal.json", webPortalConfiguration);
        result.Increment(replaceStatus, "WebPortalConfiguration");
    }

    /// <summary>
    /// Reads every ExtensionConfiguration row through EF Core's SqlQuery and writes each as
    /// ExtensionConfigurations/&lt;name&gt;.json. Each is tallied under its name followed by
    /// "Configuration".
    /// </summary>
    void WriteExtensionsConfig() {
        var table = transaction.DbContext.Database.SqlQuery<ExtensionConfiguration>($"SELECT * FROM ExtensionConfiguration").ToList();

        foreach (var extensionConfiguration in table) {
            systemLog.Verbose("Writing " + extensionConfiguration.Name + " config");

            var replaceStatus = WriteFile<ExtensionConfiguration, string>(Path.Combine(configuration.Directory, "ExtensionConfigurations"), extensionConfiguration.Name + ".json", extensionConfiguration);
            result.Increment(replaceStatus, extensionConfiguration.Name + "Configuration");
        }
    }

    /// <summary>
    /// Logs a blank line and the title, then the result rendered through ToStringRecursive.
    /// </summary>
    void ReportStatistics(ExportResult result, string title)
    {
        systemLog.Info("");
        systemLog.Info(title);
        systemLog.Info(result.ToStringRecursive(0, 3, 3));
    }

    /// <summary>
    /// A lazy iterator: nothing is written until the caller enumerates it, and each step writes one
    /// file into &lt;dir&gt;/&lt;noun&gt;s. The name is &lt;space&gt;.&lt;name or id&gt;.json;
    /// documents without a space use "system", and a null SpaceId uses the system partition key.
    /// Example: an environment named Production in Spaces-1 gives
    /// Environments/Spaces-1.Production.json.
    /// </summary>
    public IEnumerable<ReplaceStatus> WriteDocuments<TDocument, TKey>(string singularNoun, IEnumerable<TDocument> documents, ExportFileNameOption fileNameOption)
        where TDocument : class, IId<TKey>
    {
        // add s to the directory so we don't have to rename a bunch of others.  We might want to do this later though.
        var typeName = singularNoun + "s";
        var directoryPath = Path.Combine(configuration.Directory, typeName);

        foreach (var document in documents)
        {
            var innerPath = new StringBuilder();

            if (document is IMayHaveSpace iMayHaveSpace)
            {
                innerPath.Append(iMayHaveSpace.SpaceId?.Value ?? SystemPartition.Key.Value);
            }
            else
            {
                innerPath.Append("system");
            }

            innerPath.Append(".");

            if (document is INamed namedDocument && fileNameOption == ExportFileNameOption.PreferName)
            {
                // A null Name falls back to the Id, so a named document without a name still gets
                // a unique file.
                innerPath.Append(namedDocument.Name ?? document.Id.ToString());
            }
            else
            {
                innerPath.Append(document.Id);
            }

            innerPath.Append(".json");

            yield return WriteFile<TDocument, TKey>(directoryPath, innerPath.ToString(), document);
        }
    }

    /// <summary>
    /// GetFullPath resolves a relative log path against the process's current directory before the
    /// tree is copied into TaskLogs.
    /// </summary>
    public void CopyLogsDirectory(string logsDirectoryPath)
    {
        var fullTaskLogPath = Path.GetFullPath(logsDirectoryPath);
        fileSystem.CopyDirectory(fullTaskLogPath, Path.Combine(configuration.Directory, "TaskLogs"), 3);
    }

    /// <summary>
    /// Writes script text as UTF-8 to a sanitized file name and tallies it under Script. Null or
    /// whitespace scripts are skipped with no file and no count. A write failure is logged with its
    /// path and rethrown, so the caller's catch, if it has one, decides whether the export
    /// continues.
    /// </summary>
    public void WriteScript(string directory, string filename, string script)
    {
        if (string.IsNullOrWhiteSpace(script)) return;

        fileSystem.EnsureDirectoryExists(directory);
        var path = Path.Combine(directory, PathSegmentValidator.MakeValid(filename));

        using var scriptStream = new MemoryStream(Encoding.UTF8.GetBytes(script));
        try
        {
            var status = fileSystem.Replace(path, scriptStream, 3);
            systemLog.InfoFormat("  {0} {1}", status.ToString(), path);

            result.Increment(status, "Script");
        }
        catch (Exception)
        {
            systemLog.Error("Error writing " + path);
            throw;
        }
    }

    /// <summary>
    /// The central write path for every typed document. A null document returns SkippedNull without
    /// touching disk. Otherwise the JSON is written first, then the attachments, and only the JSON
    /// write's status is returned.
    /// </summary>
    public ReplaceStatus WriteFile<TDocument, TKey>(string directory, string filename, TDocument obj)
        where TDocument : class, IId<TKey>
    {
        if (obj == null)
        {
            return ReplaceStatus.SkippedNull;
        }

        var status = WriteAnyObjectToFile(directory, filename, obj);

        ExportAttachments<TDocument, TKey>(obj);

        return status;
    }

    /// <summary>
    /// Only the file name passes through MakeValid here. Directory segments are sanitized only
    /// where callers call MakeValid themselves. The JSON is encoded as UTF-8 and handed to
    /// fileSystem.Replace, whose status is logged and returned.
    /// </summary>
    ReplaceStatus WriteAnyObjectToFile(string directory, string filename, object obj)
    {
        fileSystem.EnsureDirectoryExists(directory);
        var path = Path.Combine(directory, PathSegmentValidator.MakeValid(filename));

        var json = Serialize(obj, configuration.JsonSettings);

        using var memory = new MemoryStream(Encoding.UTF8.GetBytes(json));

        var status = fileSystem.Replace(path, memory, 3);
        systemLog.InfoFormat("  {0} {1}", status, path);

        return status;
    }

    /// <summary>
    /// For documents that carry attachment references, copies each referenced stream from the
    /// attachment store into Attachments. The file is named &lt;space&gt;.&lt;key&gt; for
    /// space-aware documents, or just &lt;key&gt; otherwise. Blank keys and keys with no stored
    /// stream are warned about and skipped. Attachment writes are logged but not tallied.
    /// </summary>
    void ExportAttachments<TDocument, TKey>(TDocument obj) where TDocument : IId<TKey>
    {
        if (obj is IHaveAttachments withAttachments)
        {
            var attachmentsDir = Path.Combine(configuration.Directory, "Attachments");
            fileSystem.EnsureDirectoryExists(attachmentsDir);
            foreach (var reference in withAttachments.AttachmentReferences)
            {
                if (string.IsNullOrWhiteSpace(reference.Key))
                {
                    systemLog.WarnFormat("One of the attachment keys was null or whitespace for {0}", obj.Id);
                    continue;
                }

                string filePath;
                if (obj is IMayHaveSpace mayHaveSpace)
                {
                    var spaceSpecificPath = WithSpaceId(mayHaveSpace, reference.Key);
                    filePath = Path.Combine(attachmentsDir, spaceSpecificPath);
                }
                else
                {
                    filePath = Path.Combine(attachmentsDir, reference.Key);
                }

                // The using declaration disposes each stream at the end of its loop iteration,
                // after Replace has consumed it.
                using var stream = attachmentStore.Get(reference.Key);
                if (stream == null)
                {
                    systemLog.WarnFormat("One of the attachment files was not found for {0}. Expected to find it at {1}", obj.Id, filePath);
                    continue;
                }

                var status = fileSystem.Replace(filePath, stream, 3);
                systemLog.InfoFormat("  {0} {1}", status, filePath);
            }
        }
    }

    /// <summary>
    /// IExportable documents are swapped for their Export form before serializing. Passing
    /// typeof(object) makes Json.NET treat the root's declared type as object, which matters for
    /// settings that compare declared and runtime types. The writer is flushed so no text stays
    /// buffered when the string is read.
    /// </summary>
    internal static string Serialize(object obj, JsonSerializerSettings serializerSettings)
    {
        using var stringWriter = new StringWriter();
        using var jsonWriter = new JsonTextWriter(stringWriter);
        var target = obj is IExportable exportable ? exportable.Export() : obj;
        var serializer = JsonSerializer.Create(serializerSettings);
        serializer.Serialize(jsonWriter, target, typeof(object));
        jsonWriter.Flush();
        return stringWriter.ToString();
    }
}
