/*
 * Imports library variable sets, relying on the base conventions for keys and conversion.
 */
using Octopus.Core.Model.Variables;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class LibraryVariableSetImporter : ConventionBasedImporter<LibraryVariableSet>
    {
        public LibraryVariableSetImporter(IDocumentValidator<LibraryVariableSet> validator, ISystemLog systemLog) : base(systemLog, validator)
        {
        }

        /// <summary>
        /// Returns the base conversion unchanged, with no extra remapping of references inside the
        /// set.
        /// </summary>
        protected override LibraryVariableSet Convert(ImportedDocument source, ImportContext context, string destinationId, LibraryVariableSet existing)
        {
            var libraryVariableSet = base.Convert(source, context, destinationId, existing);

            return libraryVariableSet;
        }
    }
}
