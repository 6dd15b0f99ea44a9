/*
 * Brings an export set's recorded schema up to date. The validator first rejects any recorded name
 * the provider doesn't know. Then each script missing from SchemaVersions, compared ignoring case,
 * runs in case-insensitive name order. A script's name is appended only after its UpgradeExportSet
 * returns, so a failure leaves SchemaVersions listing just the scripts that finished.
 */
using System;
using System.Linq;
using Octopus.Upgraders.ExportSet;
using Serilog;

namespace Octopus.Upgraders
{
    public class ExportSetUpgrader
    {
        private readonly IUpgradeScriptProvider upgradeScriptProvider;
        private readonly SchemaVersionsValidator schemaVersionsValidator;
        private readonly ILogger logger;

        public ExportSetUpgrader(
            IUpgradeScriptProvider upgradeScriptProvider,
            SchemaVersionsValidator schemaVersionsValidator,
            ILogger logger)
        {
            this.upgradeScriptProvider = upgradeScriptProvider;
            this.schemaVersionsValidator = schemaVersionsValidator;
            this.logger = logger;
        }

        public void Upgrade(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            logger.Information("Upgrading export set...");

            // Materialized once so that validation and the loop use the same script instances
            // rather than having the provider build them again.
            var scripts = upgradeScriptProvider.GetScripts().ToArray();
            schemaVersionsValidator.ThrowIfSchemaUnexpected(scripts, exportSet.SchemaVersions);

            foreach (var upgradeScript in scripts
                             .Where(u => !exportSet.SchemaVersions.Contains(u.Name, StringComparer.OrdinalIgnoreCase))
                             .OrderBy(u => u.Name, StringComparer.OrdinalIgnoreCase)
                             .ToList())
            {
                upgradeScript.UpgradeExportSet(exportSet, context);
                exportSet.SchemaVersions = exportSet.SchemaVersions.Concat(new[] { upgradeScript.Name }).ToArray();
            }

            logger.Information("Export set upgraded.");
        }
    }
}
