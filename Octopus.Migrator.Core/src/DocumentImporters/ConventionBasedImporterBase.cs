/*
 * Imports one document type from a migration source into the destination database. Each document's
 * identity is matched on its space and upper-cased name, except for well-known special IDs, which
 * match on the ID itself. Import ignores source documents of other types and looks up the identity
 * in the context's identity map. It skips key collisions and documents with unsatisfied
 * dependencies, then loads any existing destination document. With no existing document it inserts
 * a converted copy; with one, and when overwriting is allowed, it compares exported JSON and
 * writes only when something changed. Subclasses supply ConvertToDestinationDocument and may use
 * RemapOrLogWarning to translate referenced IDs while counting failures in context.Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model;
using Octopus.Core.Model.Events;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Database;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Serialization.ExportModel;
using Octopus.Core.Util;
using Octopus.Core.Validation;
using Octopus.CoreUtilities.Extensions;
using Octopus.Data.Model;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public abstract class ConventionBasedImporterBase<TDocument, TKey> : IImporter<TDocument>
        where TDocument : class, IId<TKey>
    {
        /// <summary>
        /// Document types for which a missing dependency during remapping is counted and explained
        /// as routine cleanup instead of being counted as an error.
        /// </summary>
        private static readonly Type[] HistoricalTypes =
            {
                typeof (Artifact),
                typeof (Event),
                typeof (ServerTask),
                typeof (Release),
                typeof (Deployment)
            };

        /// <summary>
        /// Case-insensitive, so adding "abc" after "ABC" leaves the set unchanged.
        /// </summary>
        private readonly HashSet<string> specialIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// May be null, in which case ValidateDestinationDocument logs and skips validation.
        /// </summary>
        private readonly IValidator<TDocument> validator;
        public SpaceId SystemLevel;

        protected ConventionBasedImporterBase(ISystemLog systemLog, IValidator<TDocument> validator)
        {
            this.validator = validator;
            SystemLog = systemLog;
        }

        protected ISystemLog SystemLog { get; }

        #region IImporter Members

        /// <summary>
        /// Also used by EnsureSlugIsUnique to find the table to query for slug clashes.
        /// </summary>
        public Type Type
        {
            get { return typeof (TDocument); }
        }

        #endregion

        /// <summary>
        /// When true, UpdateExistingDocument overwrites even if the context's
        /// ExistingDocumentAction is not Overwrite.
        /// </summary>
        protected bool ForceOverwrite { get; set; }

        protected void SpecialIds(params string[] ids)
        {
            specialIds.AddRange(ids);
        }

        /// <summary>
        /// Special IDs keep their source ID as the key; every other document is keyed by source
        /// space and upper-cased name, so "Production" and "production" in one space both give the
        /// key "PRODUCTION". Throws when the name is null or empty.
        /// </summary>
        public virtual KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            if (Identity.WellKnownSpecialIds.Contains(source.SourceId))
            {
                return new KeyAndOwner
                {
                    Key = new IdentityKey(source.SourceSpaceId, source.SourceId),
                    OwnerId = null
                };
            }

            if (string.IsNullOrEmpty(source.Name))
            {
                throw new ArgumentException(
                    "Source.Name cannot be empty for " + source.DocumentType + " " + source.SourceId);
            }

            return new KeyAndOwner
            {
                Key = new IdentityKey(source.SourceSpaceId, source.Name.ToUpperInvariant()),
                OwnerId = null
            };
        }

        /// <summary>
        /// Mirrors GetKeyForSource on the destination side: special IDs by Id, named documents by
        /// upper-cased name; any other type throws unless a subclass overrides this.
        /// </summary>
        public virtual string GetKeyForDestination(TDocument destination)
        {
            if (Identity.WellKnownSpecialIds.Contains(destination.Id?.ToString()))
            {
                return destination.Id.ToString();
            }

            if (destination is INamed named)
            {
                return GetKeyForNamedDestination(named);
            }
            throw new NotImplementedException("Must override GetKeyForDestination for type " + typeof (TDocument).Name);
        }

        /// <summary>
        /// By default a document has no sub-documents whose identities need registering.
        /// </summary>
        public virtual IEnumerable<Identity> GetSubDocumentDestinationIdentities(Identity parentIdentity, ImportedDocument parentSourceDocument)
        {
            return Enumerable.Empty<Identity>();
        }

        /// <summary>
        /// The error message reads Id through dynamic because INamed does not expose it.
        /// </summary>
        static string GetKeyForNamedDestination(INamed destination)
        {
            if (string.IsNullOrEmpty(destination.Name))
            {
                throw new ArgumentException(
                    "Destination.Name cannot be empty for " + typeof (TDocument).Name + " " + ((dynamic) destination).Id.ToString());
            }

            return destination.Name.ToUpperInvariant();
        }

        #region IImporter<TDocument> Members

        /// <summary>
        /// A source whose DocumentType is not TDocument or a subtype is silently ignored.
        /// </summary>
        public void Import(ImportedDocument source, ImportContext context)
        {
            if (!typeof (TDocument).IsAssignableFrom(source.DocumentType))
            {
                return;
            }

            Identity identity;
            try
            {
                // Remap the ID prior to the insert to avoid causing a key collision
                identity = context.IdentityMap.Lookup(source);
            }
            catch (ControlledFailureException ex)
            {
                // A collision is logged at Info, counted as SkippedKeyCollision and the document
                // is skipped instead of failing the run.
                SystemLog.Info(ex);
                context.Result.Increment(ReplaceStatus.SkippedKeyCollision, source.DocumentType.Name);
                return;
            }

            // Snapshots are recognised only by "-snapshot-" in the source ID. Their unmet
            // dependencies are logged verbosely and not counted, while other documents are logged
            // at Info and counted as MissingDependencies.
            var isSnapshot = source.SourceId.Contains("-snapshot-");
            if (!identity.DependenciesSatisfied)
            {
                if (isSnapshot)
                    SystemLog.VerboseFormat(
                        "  Skipping {0} snapshot ({1}) because its dependencies were not satisfied",
                        source.DocumentType.Name,
                        source.SourceId);
                else
                {
                    SystemLog.InfoFormat(
                        "  Skipping {0} \"{1}\" ({2}) because its dependencies were not satisfied",
                        source.DocumentType.Name,
                        source.Name,
                        source.SourceId);
                    context.Result.Increment(ReplaceStatus.MissingDependencies, source.DocumentType.Name);
                }
                return;
            }

            // A null result selects the insert path; otherwise the existing document is passed on
            // so Convert can reuse it.
            TDocument existing = GetExistingDestinationDocument(source, context, identity);

            var notChanged = existing == null
                ? InsertNewDocument(source, context, identity)
                : UpdateExistingDocument(source, context, context.ExistingDocumentAction, identity, existing);

            // Null comes back when Convert produced nothing, and also when an update was skipped
            // because overwriting was not selected.
            if (notChanged == null)
            {
                SystemLog.VerboseFormat(
                    "  Could not import {0} \"{1}\" ({2})",
                    source.DocumentType.Name,
                    source.Name,
                    source.SourceId);
            }
        }

        /// <summary>
        /// Converts with no existing document; if Convert returns null nothing is written and null
        /// is returned.
        /// </summary>
        TDocument InsertNewDocument(ImportedDocument source, ImportContext context, Identity identity)
        {
            TDocument destination = Convert(source, context, identity.DestinationId, default(TDocument));

            if (destination != null)
            {
                // Slug uniqueness is settled before validation so the validator checks the final
                // slug.
                if (destination is ICanChangeSlug slugDoc)
                {
                    EnsureSlugIsUnique(identity.DestinationId, slugDoc, context);
                }

                // A validation failure throws ControlledFailureException, which is not caught here
                // or in Import.
                ValidateDestinationDocument(destination, source, context);

                try
                {
                    context.Transaction.Insert(destination);
                    // Saving straight after the insert makes a unique constraint violation surface
                    // inside this try, where both documents are logged as JSON before the
                    // exception is rethrown.
                    context.Transaction.DbContext.SaveChanges();
                    context.Result.Increment(ReplaceStatus.Created, source.DocumentType.Name);
                }
                catch (Exception ex) when (ex is UniqueConstraintViolationException)
                {
                    SystemLog.Error("Source was : " + JObject.FromObject(source, DeepObjectComparer.Serializer.Value));
                    SystemLog.Error("Destination was " + JObject.FromObject(destination, DeepObjectComparer.Serializer.Value));
                    throw;
                }

                SystemLog.VerboseFormat(
                    "  Created {0} \"{1}\" ({2} -> {3})",
                    source.DocumentType.Name,
                    source.Name,
                    source.SourceId,
                    destination.Id);
            }

            return destination;
        }

        TDocument UpdateExistingDocument(ImportedDocument source, ImportContext context,
            ExistingDocumentAction action, Identity identity, TDocument existing)
        {
            // Overwriting needs either the context action Overwrite or ForceOverwrite; otherwise
            // the document is counted as SkippedNoOverwrite and null is returned.
            if (action != ExistingDocumentAction.Overwrite && !ForceOverwrite)
            {
                SystemLog.VerboseFormat("  Skipping {0} \"{1}\" ({2}) because no overwrites selected", source.DocumentType.Name, source.Name,
                    source.SourceId);
                context.Result.Increment(ReplaceStatus.SkippedNoOverwrite, source.DocumentType.Name);
                return default(TDocument);
            }

            // The old state is serialised before Convert runs, because Convert receives the
            // existing instance and may return that same object changed.
            var oldExport = existing is IExportable oldExportable
                ? JObject.FromObject(oldExportable.Export(), DeepObjectComparer.Serializer.Value)
                : JObject.FromObject(existing, DeepObjectComparer.Serializer.Value);
            var destination = Convert(source, context, identity.DestinationId, existing);

            // A null conversion leaves the existing document untouched and nothing is counted.
            if (destination == null)
                return destination;

            var newExport = destination is IExportable newExportable
                ? JObject.FromObject(newExportable.Export(), DeepObjectComparer.Serializer.Value)
                : JObject.FromObject(destination, DeepObjectComparer.Serializer.Value);

            // Exportable documents are compared through their export model, others as whole
            // objects; only a difference leads to validation and a write, otherwise the document
            // counts as Unchanged.
            if (!DeepObjectComparer.ObjectsAreEquivalent(oldExport, newExport, out var differenceDescription))
            {
                ValidateDestinationDocument(destination, source, context);
                if (!ReferenceEquals(existing, destination))
                {
                    // If the object already exists in the database, then it's quite possible that the overwriting
                    // can change the identity itself. For example, if an environment is deleted in server A, then
                    // created again in server B, then the one in B will have the same name as the environment
                    // in A, but a different ID. Updating cannot change the ID to the one that exists in B so if
                    // the IDs are different, the object must be deleted and re-created
                    context.Transaction.Delete(existing);
                    context.Transaction.Insert(destination);
                }
                else
                {
                    // Convert returned the existing instance itself, so its identity is unchanged
                    // and an in-place update is enough.
                    context.Transaction.Update(destination);
                }

                context.Result.Increment(ReplaceStatus.Updated, source.DocumentType.Name);
                SystemLog.InfoFormat("  Overwrote {0} \"{1}\" ({2} -> {3})",
                                     source.DocumentType.Name,
                                     source.Name,
                                     source.SourceId,
                                     destination.Id);
                // Old and new exports are cut to 256 characters in the trace log, and the change
                // description to 1024 characters.
                SystemLog.TraceFormat("OLD: {0}", oldExport.ToString().LimitWithEllipses(256));
                SystemLog.TraceFormat("NEW: {0}", newExport.ToString().LimitWithEllipses(256));
                SystemLog.InfoFormat("CHANGES: {0}", differenceDescription.LimitWithEllipses(1024));
                //Empty line to review the changes
                SystemLog.Trace("");
            }
            else
            {
                SystemLog.VerboseFormat("  Skipping {0} \"{1}\" ({2} -> {3}) unchanged",
                                        source.DocumentType.Name,
                                        source.Name,
                                        source.SourceId,
                                        destination.Id);
                context.Result.Increment(ReplaceStatus.Unchanged, source.DocumentType.Name);
            }

            return destination;
        }

        /// <summary>
        /// Loads by destination ID converted to the key type TKey; subclasses can override to match
        /// documents another way.
        /// </summary>
        protected virtual TDocument GetExistingDestinationDocument(ImportedDocument source, ImportContext context,
            Identity identity)
        {
            return context.Transaction.Load<TDocument, TKey>(identity.DestinationId.ConvertToDatabaseKeyType<TKey>());
        }

        /// <summary>
        /// By default no source document is filtered out.
        /// </summary>
        public virtual bool Filter(ImportedDocument source, ImportContext context)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Builds the document with ConvertToDestinationDocument, then fixes its space and keeps
        /// the stored data version of any existing document.
        /// </summary>
        protected virtual TDocument Convert(ImportedDocument source, ImportContext context,
            string destinationId, TDocument existing)
        {
            var destination = ConvertToDestinationDocument(source, destinationId);

            if (destination is ICanChangeSpace spaced)
            {
                // A document with no space whose type may not sit in the system partition is moved
                // into the default space; First throws if no space is marked default.
                if (string.IsNullOrEmpty(spaced.SpaceId?.Value) && !Octopus.Core.Model.CanBeInSystemPartitionAttribute.IsDefinedFor<TDocument>())
                {
                    var defaultSpace = context.Transaction.Query<Space>().First(space => space.IsDefault);
                    spaced.ChangeSpaceId(defaultSpace.Id.ToSpaceId());
                }
                else
                {
                    // Otherwise the space ID is remapped through the identity map, keeping the
                    // original value when the remap yields null.
                    spaced.ChangeSpaceId(context.IdentityMap.RemapOptional<SpaceId>(null, spaced.SpaceId) ?? spaced.SpaceId);
                }
            }
            
            // Ensure the existing data version is retained on the destination object, otherwise an entity which has
            // already been updated to a newer version will suddenly get reverted to the old version with the first
            // update from the import (e.g. task snapshots)
            if (existing is IHaveDataVersion existingWithVersion && destination is IHaveDataVersion destinationWithVersion)
            {
                destinationWithVersion.WithPropertyValueOnTargetType(x => x.DataVersion, existingWithVersion.DataVersion);
            }
            
            return destination;
        }

        protected virtual void ValidateDestinationDocument(TDocument destination, ImportedDocument source,
            ImportContext context)
        {
            if (validator == null)
            {
                SystemLog.InfoFormat(
                    "Skipping validation for {0} {1}. Please ensure you have not modified the source document prior to import, this is not a supported scenario.",
                    source.DocumentType.Name, destination.Id);
                return;
            }

            // Validators that implement IValidatorContext get the current transaction, so their
            // rules can query the destination database.
            if (validator is IValidatorContext validatorContext)
            {
                validatorContext.RelationalTransaction = context.Transaction;
            }

            var result = validator.Validate(destination);

            // Every error is recorded, prefixed with the source ID and a colon, but only the first
            // message is carried by the thrown exception.
            if (!result.IsValid)
            {
                foreach (var error in result.Errors)
                {
                    context.Result.AddError(source.SourceId + ": " + error.ErrorMessage);
                }

                throw new ControlledFailureException(result.Errors.First().ErrorMessage);
            }
        }

        /// <summary>
        /// Returns the remapped destination ID, or null after counting and explaining a missing
        /// dependency or a missing destination document.
        /// </summary>
        protected string RemapOrLogWarning(ImportContext context, string destinationId, string sourceId, SpaceId spaceId)
        {
            try
            {
                return context.IdentityMap.Remap(spaceId, destinationId);
            }
            catch (MissingDependencyException)
            {
                // This check matches "snapshot" anywhere in the ID, which is broader than the
                // "-snapshot-" test in Import.
                if (sourceId.Contains("snapshot"))
                {
                    context.Result.Increment(ReplaceStatus.MissingDependencies, typeof (TDocument).Name + " snapshot");
                }
                else if (HistoricalTypes.Contains(typeof (TDocument)))
                {
                    var type = typeof (TDocument).Name;
                    context.Result.Increment(ReplaceStatus.MissingDependencies, type);
                    context.Result.AddExplanation("Missing dependencies for " + type +
                                                  "s may happen when an object has been deleted that the " + type +
                                                  " depended on. This is usually not a problem at all, it's just cleanup that happens during import.");
                }
                else
                {
                    // Any other type is counted as an Error, with an explanation pointing to a
                    // possible problem in the backup.
                    var type = typeof (TDocument).Name;
                    context.Result.Increment(ReplaceStatus.Error, "Missing dependencies", type);
                    context.Result.AddExplanation("Missing dependencies for " + type +
                                                  "s may indicate a problem with your backup. Please check each of the documents in error to make sure no critical data is missing.");
                }
                return null;
            }
            catch (MissingDestinationException ex)
            {
                // A missing destination is treated as an internal error: counted, logged as a
                // warning naming both documents, and added to errors and explanations.
                context.Result.Increment(ReplaceStatus.Error, "Missing destination (internal error)");
                SystemLog.WarnFormat(
                    "The {0} '{1}' ({2}) does not exist in the destination database, importing `{3}` was skipped.",
                    ex.Identity.DocumentType.Name,
                    ex.Identity.Name,
                    ex.Identity.SourceId,
                    sourceId);
                context.Result.AddError("Missing a destination document (this is an internal error)");
                context.Result.AddExplanation(
                    "'Missing a destination document' is a more serious error. Please contact support.");
                return null;
            }
        }

        /// <summary>
        /// Uniquifier tries candidate slugs and the callback reports a clash when another row in
        /// TDocument's table, one with a different Id, already has that slug. The check is narrowed
        /// to the same space or project when the document has one.
        /// </summary>
        void EnsureSlugIsUnique(string id, ICanChangeSlug slugDoc, ImportContext context)
        {
            slugDoc.ChangeSlug(Uniquifier.UniquifyString(slugDoc.Slug,
                                                         slug =>
                                                         {
                                                             var table = TableName.ForWithSchema(Type);
                                                             var parameters = new CommandParameterValues
                                                             {
                                                                 { "id", id },
                                                                 { "slug", slug }
                                                             };
                                                             var query =
                                                                 $"SELECT COUNT(*) FROM [{table.schema}].[{table.tableName}] WHERE Id <> @id AND Slug = @slug";
                                                             if (slugDoc is IMayHaveSpace mayBeInSpace)
                                                             {
                                                                 query += " AND SpaceId = @spaceId";
                                                                 // A null space is compared as an empty string; the
                                                                 // project check below does the same.
                                                                 parameters.Add("spaceId", mayBeInSpace.SpaceId?.ToString() ?? string.Empty);
                                                             }
                                                             if (slugDoc is IHaveProject hasProject)
                                                             {
                                                                 query += " AND ProjectId = @projectId";
                                                                 parameters.Add("projectId", hasProject.ProjectId?.ToString() ?? string.Empty);
                                                             }

                                                             return context.Transaction.DbContext.Database
                                                                           .ExecuteScalar<int>(query, parameters) > 0;
                                                         }));
        }

        /// <summary>
        ///     Must be implemented, converts the document from whatever
        ///     would get returned by the serializer to the target which is
        ///     TDocument
        /// </summary>
        protected abstract TDocument ConvertToDestinationDocument(ImportedDocument source, string destinationId);
    }
}
