using DbUp.Builder;
using DbUp.Engine.Output;
using DbUp.Support;
using Octopus.Upgraders;
using SqlServerStandIn;

namespace Octopus.Server.Database;

/// <summary>
/// Brings the database up to date at start-up: DbUp runs the upgrade scripts not yet in its journal,
/// in the provider's name order, and stops the start at the first that fails.
/// </summary>
class DatabaseUpgrader(IUpgradeScriptProvider scriptProvider, SqlStandInDatabase database, ILoggerFactory loggerFactory)
{
    public void Upgrade()
    {
        var builder = new UpgradeEngineBuilder();
        builder.Configure(configuration =>
        {
            var log = new MicrosoftUpgradeLog(loggerFactory.CreateLogger<DatabaseUpgrader>());
            configuration.AddLog(log);
            configuration.ConnectionManager = new SqlStandInConnectionManager(database);
            configuration.ScriptProviders.Add(scriptProvider);
            // The provider's order: names compared case-insensitively, as the export-set upgrade does.
            configuration.ScriptNameComparer = new ScriptNameComparer(StringComparer.OrdinalIgnoreCase);
            configuration.Journal = new SqlStandInJournal(database);
            configuration.ScriptExecutor = new DbCommandUpgradeScriptExecutor(configuration.ConnectionManager, log, configuration.Journal);
        });

        var result = builder.Build().PerformUpgrade();
        if (!result.Successful)
            throw new InvalidOperationException($"Upgrade script {result.ErrorScript?.Name} failed", result.Error);
    }
}
