using System;
using System.Linq;
using FluentValidation;
using Octopus.Core.Model.Variables;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Extensions;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared;
using Octopus.Variables;

namespace Octopus.Migrator.Core.DocumentImporters
{
	/// <summary>
	/// Imports variable sets, remapping the owner, id-typed variable values and scope ids from
	/// source to destination ids, and merging in variables that exist only in the destination.
	/// </summary>
	public class VariableSetImporter<TVariableSet> : ConventionBasedImporter<TVariableSet, VariableSetIdentifier>
		where TVariableSet : VariableSet
	{
		readonly IVariableTypeRegistry variableTypeRegistry;

		public VariableSetImporter(ISystemLog systemLog, IDocumentValidator<VariableSet> validator, IVariableTypeRegistry variableTypeRegistry)
			: base(systemLog, validator)
		{
			this.variableTypeRegistry = variableTypeRegistry;
		}

		public override bool Filter(ImportedDocument source, ImportContext context)
		{
			// This is a hack to exclude project variable sets with an old format
			if (source.SourceId.IndexOf("deployment", StringComparison.OrdinalIgnoreCase) > 0)
				return false;
			return true;
		}

		public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
		{
			var sourceProjectId = source.Json.Value<string>("OwnerId");
			// The source id gets a "$" prefix, so variable set keys never collide with the key of
			// the document that owns them.
			var sourceId = "$" + source.SourceId;

			return new KeyAndOwner()
			{
				Key = new IdentityKey(source.SourceSpaceId, sourceId),
				OwnerId = sourceProjectId
			};
		}

		public override string GetKeyForDestination(TVariableSet destination)
		{
			// The destination key is the legacy string form of the id, to compare with the
			// "$"-prefixed source key.
			return destination.Id.ToLegacyStringId();
		}

		protected override TVariableSet Convert(ImportedDocument source, ImportContext context, string destinationId, TVariableSet existing)
		{
			// The source space id is used for every remap below, since identity map entries are
			// keyed by source space.
			var sourceSpaceId = source.SourceSpaceId;
			var destination = base.Convert(source, context, destinationId, existing);
			
			// The owner is checked before and after remapping, so the message tells whether the
			// source document or the map lacked it.
			if (destination.OwnerId is null)
				throw new ControlledFailureException("Missing SOURCE owner for " + source.SourceId);

			destination.ChangeOwnerId(context.IdentityMap.Remap(sourceSpaceId, destination.OwnerId));

			if (destination.OwnerId is null)
				throw new ControlledFailureException("Missing DESTINATION owner for " + source.SourceId);

			ConvertVariables(context.IdentityMap, sourceSpaceId, (VariableSet)existing, destination);

			return destination;
		}

		protected internal void ConvertVariables(IIdentityMap map, SpaceId sourceSpaceId, VariableSet existing, VariableSet destination)
		{
			// Iterates a snapshot, because the loop replaces and removes entries in the same
			// collection.
			foreach (var variable in destination.Variables.ToArray())
			{
				var builder = variable.Builder()
					.SetName(variable.Name.Trim());
				
				// Only values whose type the registry maps to a document type hold ids; other
				// values keep their text.
				if (variableTypeRegistry.GetDocumentType(variable.Type).HasValue)
				{
					// Map from src standard octopus ids to dst standard octopus ids (ignore imported attachment ids)
					// Except for certificates on frozen variable sets, which can sometimes be missing.
					var value = (variable.Type == VariableType.Certificate && destination.IsFrozen) ?
						map.RemapOptional(sourceSpaceId, variable.Value) :
						map.Remap(sourceSpaceId, variable.Value);
					builder.SetValue(value);
				}

				RemapVariableScopes(sourceSpaceId, builder, map);

				var newVariable = builder.Build();
				destination.ReplaceVariable(variable, newVariable);

				// A variable whose scopes all failed to remap would become unscoped and apply
				// everywhere, so it is removed instead.
				if (variable.Scope.Values.Any() && !newVariable.Scope.Values.Any())
				{
					SystemLog.Warn($"Variable '{newVariable.Name}' dropped, as it was previously scoped to '{variable.Scope}', but these scopes are not available");
					destination.RemoveVariable(newVariable);
				}
			}

			// With no existing set there is nothing to merge.
			if (existing is null)
				return;

			// Add any variables that done originally exist in the destination
			var originalVariables = existing.Variables.Where(existingVariable =>
				destination.Variables.All(destinationVariable => !Matches(destinationVariable, existingVariable)));
			// Destination variables not matched by id, or by name, value and scope, are kept, so
			// the import adds to them without dropping any.
			foreach (var variable in originalVariables)
			{
				destination.AddVariable(variable);
			}
		}

		/// <summary>
		/// Two variables match when the ids are equal or when name, value and scope are all equal.
		/// </summary>
		static bool Matches(VariableDeclaration destinationVariable, VariableDeclaration existingVariable)
		{
			// Specifically not IgnoreDerivedProperties, as we don't want to match a type SubstitutionType TextVariable with a type SubstitutionType LegacyAttachmentVariable - we need to preserve both of these.
			return destinationVariable.Id == existingVariable.Id || 
				   (destinationVariable.Name == existingVariable.Name
				   && destinationVariable.Value == existingVariable.Value
				   && destinationVariable.Scope.Equals(existingVariable.Scope));
		}

		static void RemapVariableScopes(SpaceId spaceId, VariableDeclarationBuilder builder, IIdentityMap map)
		{
			if (builder.Scope is null)
				return;

			// Copies the scope pairs because the loop writes back into builder.Scope while
			// iterating.
			var toRemap = builder.Scope.ToArray();

			foreach (var pair in toRemap)
			{
				switch (pair.Key)
				{
					// Some scope values may be Ids and need remapping, but others are strings that aren't ids.
					// Attempt to remap all values: if the value isn't an Id, remapping is a no-op, so it doesn't matter
					case ScopeField.Environment:
					case ScopeField.Machine:
					case ScopeField.Action:
					case ScopeField.Channel:
					case ScopeField.Project:
					case ScopeField.Tenant:
						// RemapOptional changes the collection in place and leaves unknown values
						// as they are, so the remapped collection is written back as a new scope
						// value.
						var refCollection = pair.Value.ToReferenceCollection();
						map.RemapOptional(spaceId, refCollection);
						builder.Scope[pair.Key] = new ScopeValue(refCollection);
						break;
					// Other scope fields keep their values as they are.
					default:
						continue;
				}
			}
		}

		protected override void ValidateDestinationDocument(TVariableSet destination, ImportedDocument source, ImportContext context)
		{
			// Frozen sets skip validation, since their certificate references may be left unmapped
			// above.
			if(destination.IsFrozen)
			{
				SystemLog.VerboseFormat("Skipping validation of frozen variable set {0} during import.", destination.Id);
				return;
			}
			
			base.ValidateDestinationDocument(destination, source, context);
		}
	}
}
