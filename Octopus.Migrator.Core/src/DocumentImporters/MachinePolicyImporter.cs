/*
 * Imports machine policies with no custom conversion, so keys and conversion come entirely from
 * the base conventions.
 */
using Octopus.Core.Model.Policies;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class MachinePolicyImporter : ConventionBasedImporter<MachinePolicy>
    {
        public MachinePolicyImporter(IDocumentValidator<MachinePolicy> validator, ISystemLog systemLog)
            : base(systemLog, validator)
        {
        }
    }
}
