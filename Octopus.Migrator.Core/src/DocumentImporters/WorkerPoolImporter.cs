/*
 * Imports worker pools with the convention-based importer's default behaviour. This class supplies
 * only the validator and log.
 */
using Octopus.Core.Model.WorkerPools;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using FluentValidation;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class WorkerPoolImporter : ConventionBasedImporter<WorkerPool>
    {
        public WorkerPoolImporter(IValidator<WorkerPool> validator, ISystemLog systemLog)
            : base(systemLog, validator)
        {
        }
    }
}
