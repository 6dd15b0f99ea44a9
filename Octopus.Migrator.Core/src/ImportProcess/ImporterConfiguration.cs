/*
 * Holds the settings for an import run and builds the map from document type to importer. Each
 * importer is registered for its own Type. It is also registered for every subclass of that Type
 * in the same assembly, unless another importer names that subclass explicitly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Migrator.Core.DocumentImporters;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Migrator.Core.ImportProcess
{
    public class ImporterConfiguration
    {
        public readonly bool IncludeTaskLogs;
        public ImporterConfiguration(
            IEnumerable<IImporter> importers,
            ImportOrder importOrder,
            ImportCommitBehavior importCommitBehavior,
            ExistingDocumentAction existingDocumentAction,
            DateTimeOffset? oldest = null,
            RawLogImportBehaviour rawLogImportBehaviour = RawLogImportBehaviour.Default,
            bool importTaskLogs = false)
        {
            Importers = CreateImporterDictionary(importers);
            ImportOrder = importOrder;
            CommitBehavior = importCommitBehavior;
            ExistingDocumentAction = existingDocumentAction;
            Oldest = oldest ?? DateTimeOffset.MinValue;
            RawLogImportBehaviour = rawLogImportBehaviour;
            IncludeTaskLogs = importTaskLogs;
        }

        public IDictionary<Type, IImporter> Importers { get; }
        public ImportOrder ImportOrder { get; }
        public ImportCommitBehavior CommitBehavior { get; }
        public ExistingDocumentAction ExistingDocumentAction { get; }
        public DateTimeOffset Oldest { get; }
        public RawLogImportBehaviour RawLogImportBehaviour { get; }

        private static IDictionary<Type, IImporter> CreateImporterDictionary(IEnumerable<IImporter> importers)
        {
            // ToDictionary throws ArgumentException if two importers report the same Type.
            var explicitImporters = importers.ToDictionary(importer => importer.Type, importer => importer);

            var subclassImporters = importers
                .SelectMany(importer => GetSubclasses(importer.Type)
                    .Where(subclass => !explicitImporters.ContainsKey(subclass))
                    .Select(subclass => new KeyValuePair<Type, IImporter>(subclass, importer)));

            // A subclass reached from two registered types, for example C deriving from B deriving
            // from A where A and B have importers but C does not, yields two entries, and this
            // ToDictionary throws.
            return explicitImporters.Concat(subclassImporters).ToDictionary(i => i.Key, i => i.Value);
        }

        private static IEnumerable<Type> GetSubclasses(Type t)
        {
            // IsSubclassOf excludes the type itself and types that only implement it as an
            // interface.
            return t.Assembly.GetTypes().Where(type => type.IsSubclassOf(t));
        }
    }
}
