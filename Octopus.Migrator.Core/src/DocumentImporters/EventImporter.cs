/*
 * Imports audit events and identifies each one by its content rather than by its id. The key joins
 * message, occurrence ticks, category and username, so the same event found again maps to the one
 * already imported. Filter drops events older than the context's cutoff. Convert returns an
 * existing match unchanged. For a new event it remaps the user, related documents and message
 * references, and drops machine or worker events whose target or worker could not be found.
 */
using System.Linq;
using FluentValidation;
using Serilog;
using Octopus.Core.Migrator;

using Octopus.Core.Model;
using Octopus.Core.Model.Events;
using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Core.Model.Machines.Workers;
using Octopus.Core.Resources;
using Octopus.CoreUtilities.Extensions;
using Octopus.Data.Model;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class EventImporter : ConventionBasedImporter<Event>
    {
        public EventImporter(IValidator<Event> validator, ISystemLog systemLog)
            : base(systemLog, validator)
        {
        }

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            var @event = source.Import<Event>();
            // Source and destination keys are both built by MakeKey, so an event imported earlier
            // is matched again on re-import.
            return new KeyAndOwner { Key = new IdentityKey(source.SourceSpaceId, MakeKey(@event)), OwnerId = null };
        }

        public override string? GetKeyForDestination(Event destination)
        {
            return MakeKey(destination);
        }

        // Ignore UserId, Related Documents
        string MakeKey(Event @event)
        {
            // The parts are joined with no separator; for example Message "Created", UtcTicks 100,
            // Category "X" and no username give "Created100X-".
            return @event.Message + @event.Occurred.UtcTicks + @event.Category + (@event.Username ?? "-");
        }

        public override bool Filter(ImportedDocument source, ImportContext context)
        {
            var @event = source.Import<Event>();
            // Events that occurred before context.Oldest are counted as SkippedTooOld and not
            // imported.
            if (context.Oldest > @event.Occurred)
            {
                context.Result.Increment(ReplaceStatus.SkippedTooOld, "Event");
                return false;
            }

            return true;
        }

        protected override Event? Convert(ImportedDocument source, ImportContext context, string? destinationId, Event? existing)
        {
            // An event already in the destination is kept exactly as it is, with no remapping.
            if (existing != null)
                return existing;

            var spaceId = source.SourceSpaceId;

            var destination = base.Convert(source, context, destinationId, null);

            destination.UserId = context.IdentityMap.RemapOrCurrent(spaceId, destination.UserId)!;
            context.IdentityMap.RemapOptional(spaceId, destination.RelatedDocumentIds);

            // Runs after the related document ids are remapped, so it works on destination ids.
            destination.DenormalizeSpecialRelatedDocumentReferences();

            // A missing ChangeDetails is replaced by an empty one.
            destination.ChangeDetails ??= new ChangeDetails();

            RemapMessageReferences(context, spaceId, destination);

            // If this is a deployment target / worker event, then we must have switched the related doc id to point at a deployment target or worker
            // that has been deleted, so skip it.
            if (EventGroup.Machines.GetCategories().Contains(destination.Category))
            {
                // Returns null in place of a document and counts the event as SkippedIncomplete.
                if (destination.GetRelatedDocumentOrDefault<DeploymentTarget>().IsNullOrEmpty() && destination.GetRelatedDocumentOrDefault<Worker>().IsNullOrEmpty())
                {
                    SystemLog.Warn($"  Skipping Event {source.SourceId} : It relates to a machine or worker that was not found.  This can happen when a machine or worker is deleted or is not in the destination Octopus.");
                    context.Result.Increment(ReplaceStatus.SkippedIncomplete, "Event");
                    return null;
                }
            }
            return destination;
        }

        //The CommandWithFriendlyName event (when deploying / running an 'ad-hoc' script) has message references that need to be remapped.
        private static void RemapMessageReferences(ImportContext context, SpaceId sourceSpaceId, Event destination)
        {
            // A reference with no mapping becomes "NotFound". StartIndex and Length are kept, so
            // the positions in the message text still line up.
            var remappedReferences = destination.MessageReferences.Select(reference => new EventReference(context.IdentityMap.RemapOptional(sourceSpaceId, reference.ReferencedDocumentId) ?? "NotFound",
                reference.StartIndex,
                reference.Length)).ToArray();

            // The remapped references were copied into an array before this, because clearing
            // first would leave the lazy Select with nothing to read.
            destination.MessageReferences.Clear();
            destination.MessageReferences.AddRange(remappedReferences);
        }
    }
}
