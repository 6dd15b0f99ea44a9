/*
 * Exports and imports lifecycles together with the environments they refer to. On export, each
 * lifecycle in the processor's newly processed results has its referenced environments exported
 * under a child breadcrumb named after it. On import, each lifecycle is matched by slug or name
 * against what already exists. An unmatched one is moved into the target space and has its release
 * retention policies capped to the license. Its environments are then imported, and its
 * environment ids are rewritten to the imported targets' ids before the insert, so the stored
 * lifecycle never points at source-side environment ids.
 */
using System;
using System.Linq;
using Octopus.Core.Features.Lifecycles.Mapping;
using Octopus.Core.Features.Licensing;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Lifecycles;
using Octopus.Core.Persistence.Git;
using Octopus.Core.RelationalStorage;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

namespace Octopus.ImportExport.DocumentSources
{
    /// <summary>
    /// Handles both Lifecycle and EphemeralEnvironmentLifecycle through LifecycleBase, keyed by
    /// string ids, and delegates all environment work to the injected environment source.
    /// </summary>
    class LifecycleDocumentSource : DocumentSourceBase<LifecycleBase, string>
    {
        readonly EnvironmentDocumentSource environmentDocumentSource;
        readonly ILicenseChecker licenseChecker;

        public LifecycleDocumentSource(EnvironmentDocumentSource environmentDocumentSource, ILicenseChecker licenseChecker)
        {
            this.environmentDocumentSource = environmentDocumentSource;
            this.licenseChecker = licenseChecker;
        }

        public ExportProcessingResult<LifecycleBase, string> ProcessDocumentsForExport(ExportContext context, string[] ids, ImportExportBreadcrumb exportBreadcrumb)
        {
            // The callback only writes a log line per lifecycle; environment export is done below,
            // and only for the documents listed in NewlyProcessed.
            var results = context.DocumentProcessor.Process<LifecycleBase>(ids, lifecycle => { context.WithinLogContext<LifecycleBase>($"Exported '{lifecycle.Name}'", "Lifecycle"); });

            context.WithinLogContext<LifecycleBase>(
                taskLog =>
                {
                    foreach (var lifecycleDocument in results.NewlyProcessed)
                    {
                        // Collected outside the breadcrumb so an unsupported lifecycle type throws
                        // before any child breadcrumb or logging block is opened for it.
                        var environmentIds = GetEnvironmentIds(lifecycleDocument);

                        // Each lifecycle gets its own breadcrumb and logging block, so environment
                        // export messages nest under the lifecycle's name.
                        exportBreadcrumb.WithinChildBreadcrumb<LifecycleBase>(lifecycleDocument.Document.Name,
                            _ => environmentDocumentSource.ProcessDocumentsForExport(context, environmentIds),
                            taskLog,
                            LoggingBlockOwnership.HasOwnBlock);
                    }
                },
                "Lifecycle");

            return results;
        }

        /// <summary>
        /// For a Lifecycle, the ids are the union of every phase's deployment targets with
        /// duplicates removed; for example, phases targeting [E1, E2] and [E2, E3] give [E1, E2,
        /// E3]. An ephemeral lifecycle yields just its parent environment, and any other subtype
        /// throws.
        /// </summary>
        static DeploymentEnvironmentId[] GetEnvironmentIds(ExportDocument<LifecycleBase, string> lifecycleDocument)
        {
            var lifecycle = lifecycleDocument.Document as Lifecycle;
            if (lifecycle != null)
            {
                return lifecycle.Phases.SelectMany(p => p.AllDeploymentTargets).Distinct().ToArray();
            }

            var ephemeralLifecycle = lifecycleDocument.Document as EphemeralEnvironmentLifecycle;
            if (ephemeralLifecycle != null)
            {
                return [ephemeralLifecycle.ParentEnvironmentId];
            }

            throw new InvalidOperationException("Unknown lifecycle type: " + lifecycleDocument.Document.GetType().FullName);
        }

        public ImportProcessingResult<LifecycleBase, string> ImportDocuments(ImportContext context, string[] ids, ImportExportBreadcrumb importBreadcrumb)
        {
            // The mapping that ImportLifecycle returns for each document, whether it matches an
            // existing lifecycle or a newly created one, becomes part of the processing result.
            return context.WithinLogContext<LifecycleBase, ImportProcessingResult<LifecycleBase, string>>(taskLog =>
            {
                return context.DocumentProcessor.Process<LifecycleBase, string>(ids,
                    importedLifecycle =>
                    {
                        return importBreadcrumb.WithinChildBreadcrumb(importedLifecycle.Document,
                            breadcrumb => { return ImportLifecycle(context, importedLifecycle, taskLog, breadcrumb); },
                            taskLog,
                            LoggingBlockOwnership.HasOwnBlock);
                    });
            }, "Lifecycle");
        }

        ImportedDocumentMapping<LifecycleBase, string> ImportLifecycle(ImportContext context, ImportDocument<LifecycleBase, string> importedLifecycle, ITaskLog taskLog, ImportExportBreadcrumb<LifecycleBase> breadcrumb)
        {
            // A match by slug or name is reused as it is: nothing is inserted, and the imported
            // lifecycle's environments are not imported for it.
            var existingLifecycle = context.QueryExecutor.GetBySlugOrName<LifecycleBase>(importedLifecycle.Document.Slug, importedLifecycle.Document.Name);
            if (existingLifecycle != null)
            {
                taskLog.Info($"Matched existing '{existingLifecycle.Name}' (Id: {existingLifecycle.Id}, Slug: {existingLifecycle.Slug})");
                return new(importedLifecycle.OriginalId, existingLifecycle);
            }

            // The imported document itself is mutated and inserted, so space, retention and
            // environment changes all land on the saved object.
            var newLifecycleBase = importedLifecycle.Document;
            newLifecycleBase.ChangeSpaceId(context.SpaceId);

            // Done before the insert so a policy that the license rejects is never stored.
            ProcessRetentionLimitsForNewLifecycle(newLifecycleBase, taskLog);

            // Each branch calls the overload for its concrete type; for any other subtype, no
            // environments are imported or rewritten.
            if (newLifecycleBase is Lifecycle newLifecycle)
            {
                ImportReplaceEnvironments(context, breadcrumb, newLifecycle);
            }

            if (newLifecycleBase is EphemeralEnvironmentLifecycle newEphemeralLifecycle)
            {
                ImportReplaceEnvironments(context, breadcrumb, newEphemeralLifecycle);
            }

            Insert(newLifecycleBase, context.QueryExecutor);

            taskLog.Info($"Created new '{newLifecycleBase.Name}' ({newLifecycleBase.Id})");
            return new(importedLifecycle.OriginalId, newLifecycleBase);
        }

        void ImportReplaceEnvironments(ImportContext context, ImportExportBreadcrumb<LifecycleBase> breadcrumb, Lifecycle newLifecycle)
        {
            // All distinct environment ids across the phases are imported in one call, and the
            // result is then used as the original-id to target lookup for every phase.
            var originalEnvironmentIdToNewEnvironment = environmentDocumentSource.ImportDocuments(context,
                newLifecycle.Phases.SelectMany(p => p.AllDeploymentTargets).Distinct().ToArray(),
                breadcrumb);

            foreach (var phase in newLifecycle.Phases)
            {
                ReplaceEnvironmentIds(phase, originalEnvironmentIdToNewEnvironment);
            }
        }

        void ImportReplaceEnvironments(ImportContext context, ImportExportBreadcrumb<LifecycleBase> breadcrumb, EphemeralEnvironmentLifecycle newLifecycle)
        {
            // The ephemeral variant passes the lifecycle and its single parent environment id to a
            // different environment import overload.
            var importedParentEnvironment = environmentDocumentSource.ImportDocuments(context,
                newLifecycle,
                newLifecycle.ParentEnvironmentId,
                breadcrumb);
            ReplaceEnvironmentIds(newLifecycle, importedParentEnvironment);
        }

        /// <summary>
        /// The lifecycle-level release policy is checked for every lifecycle type, but per-phase
        /// policies are checked only for a Lifecycle, since only that type has phases here.
        /// </summary>
        void ProcessRetentionLimitsForNewLifecycle(LifecycleBase newLifecycleBase, ITaskLog taskLog)
        {
            CheckRetentionPolicy(
                newLifecycleBase.ReleaseRetentionPolicy,
                r =>
                {
                    newLifecycleBase.ReleaseRetentionPolicy = r.ToReleaseRetentionPolicy();
                    taskLog.Warn($"Updated retention policy for lifecycle '{newLifecycleBase.Name}', due to licensing constraints");
                });
            /* Intentionally not checking the tentacle retention policy, since that will be changed on the next deploy, and won't suffer any violations.*/

            if (newLifecycleBase is Lifecycle lifecycle)
            {
                foreach (var phase in lifecycle.Phases)
                {
                    ProcessRetentionLimitsForPhase(lifecycle.Name, phase, taskLog);
                }
            }
        }

        void ProcessRetentionLimitsForPhase(string lifecycleName, Phase phase, ITaskLog taskLog)
        {
            CheckRetentionPolicy(
                phase.ReleaseRetentionPolicy,
                r =>
                {
                    phase.ReleaseRetentionPolicy = r.ToReleaseRetentionPolicy();
                    taskLog.Warn($"Updated retention policy for phase {phase.Name} of lifecycle '{lifecycleName}', due to licensing constraints");
                });
            /* Intentionally not checking the tentacle retention policy, since that will be changed on the next deploy, and won't suffer any violations.*/
        }

        /// <summary>
        /// A null policy, or one the license checker reports as valid, is left unchanged.
        /// Otherwise, the effective retention period from the license limits is passed to the
        /// callback, and the caller converts it to a release policy and logs a warning.
        /// </summary>
        void CheckRetentionPolicy(Core.Model.Lifecycles.Retention.ReleaseRetentionPolicy policy, Action<Server.MessageContracts.RetentionPeriod> callbackToChangePolicy)
        {
            if (policy == null || licenseChecker.CanSafelySetReleaseRetentionPolicy(policy).IsValid)
                return;

            var limits = licenseChecker.GetLicenseLimits();
            var newRetentionPeriod = limits.GetEffectiveRetentionPeriod();
            callbackToChangePolicy(newRetentionPeriod);
        }

        void ReplaceEnvironmentIds(Phase phase, ImportProcessingResult<DeploymentEnvironmentBase, string> originalEnvironmentIdToNewEnvironment)
        {
            ReplaceIds(phase.AutomaticDeploymentTargets, originalEnvironmentIdToNewEnvironment);
            ReplaceIds(phase.OptionalDeploymentTargets, originalEnvironmentIdToNewEnvironment);
        }

        void ReplaceEnvironmentIds(EphemeralEnvironmentLifecycle lifecycle, ImportProcessingResult<DeploymentEnvironmentBase, string> originalEnvironmentIdToNewEnvironment)
        {
            // The mapping is looked up by the raw string value of the original parent id, and its
            // target id is converted back into an environment id.
            var environmentMapping = originalEnvironmentIdToNewEnvironment.GetMapping(lifecycle.ParentEnvironmentId.Value);

            lifecycle.ChangeParentEnvironmentIdForBentoImport(environmentMapping.TargetId.ToDeploymentEnvironmentId());
        }

        /// <summary>
        /// Replaces each id with its mapped target in the same order. ToArray finishes every lookup
        /// before ReplaceAll changes the collection that the query reads from.
        /// </summary>
        void ReplaceIds(ReferenceCollection<DeploymentEnvironmentId> referenceCollection, ImportProcessingResult<DeploymentEnvironmentBase, string> originalEnvironmentIdToNewEnvironment)
        {
            var importedDocumentMappings = referenceCollection.Select(x => originalEnvironmentIdToNewEnvironment.GetMapping(x.Value))
                .ToArray();
            referenceCollection.ReplaceAll(
                importedDocumentMappings.Select(x => x.TargetId.ToDeploymentEnvironmentId()));
        }
    }
}
