/*
 * Base importers for execution documents. Each source document is keyed by its creation ticks and
 * name joined with "_" and is owned by its project id. The one-parameter form fixes the id type to
 * string.
 */
using System.Linq;
using FluentValidation;
using Octopus.Core.Migrator;

using Octopus.Core.Model.Projects;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public abstract class ExecutionImporter<TDocument> : ExecutionImporter<TDocument, string> where TDocument : class, Data.Model.IId, IExecution<string>
    {
        protected ExecutionImporter(IValidator<TDocument> validator, ISystemLog systemLog) : base(validator, systemLog)
        {
        }

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            // Builds the same key as the two-parameter form below.
            var model = source.Import<TDocument>();
            var projectId = model.ProjectId.Value;
            var key = MakeKey(model.Created.UtcTicks, model.Name);
            return new KeyAndOwner { Key = new IdentityKey(source.SourceSpaceId, key), OwnerId = projectId };
        }
    }

    public abstract class ExecutionImporter<TDocument, TKey> : ConventionBasedImporter<TDocument, TKey>
        where TDocument : class, Data.Model.IId<TKey>, IExecution<TKey>
    {
        protected ExecutionImporter(IValidator<TDocument> validator, ISystemLog systemLog) : base(systemLog, validator)
        {
        }

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            var model = source.Import<TDocument>();
            var projectId = model.ProjectId.Value;
            // For example, UtcTicks 100 and Name "Release 1" give the key "100_Release 1".
            var key = MakeKey(model.Created.UtcTicks, model.Name);
            return new KeyAndOwner { Key = new IdentityKey(source.SourceSpaceId, key), OwnerId = projectId };
        }

        protected static string MakeKey(params object[] objects)
        {
            // The parts are joined with "_" in the order they are passed.
            return string.Join("_", objects);
        }
    }
}
