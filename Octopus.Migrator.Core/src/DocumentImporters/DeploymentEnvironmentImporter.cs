/*
 * Imports static deployment environments using the shared convention-based importer, which gets
 * the validator and system log.
 */
using FluentValidation;
using Octopus.Core.Model.Environments;
using Octopus.Diagnostics;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class DeploymentEnvironmentImporter : ConventionBasedImporter<StaticDeploymentEnvironment>
    {
        public DeploymentEnvironmentImporter(IValidator<StaticDeploymentEnvironment> validator, ISystemLog systemLog) : base(systemLog, validator)
        {
        }
    }
}
