/*
 * Imports proxy documents entirely through the convention-based importer, passing only the
 * injected validator and system log to the base.
 */
using FluentValidation;
using Octopus.Core.Resources;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Core.Model.Machines;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class ProxyImporter : ConventionBasedImporter<Proxy>
    {
        public ProxyImporter(IValidator<Proxy> validator, ISystemLog systemLog)
            : base(systemLog, validator)
        {
        }
    }
}
