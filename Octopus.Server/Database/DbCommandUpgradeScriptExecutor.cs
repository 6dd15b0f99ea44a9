using System.Data;
using DbUp.Engine;
using DbUp.Engine.Output;
using DbUp.Engine.Transactions;
using Octopus.Core.Initialization;

namespace Octopus.Server.Database;

/// <summary>
/// DbUp's executor for the upgrade scripts: a script that runs its own commands does so through the
/// managed connection; any other runs its text as one command. Each is journaled once it succeeds.
/// </summary>
class DbCommandUpgradeScriptExecutor(IConnectionManager connectionManager, IUpgradeLog log, IJournal journal) : IScriptExecutor
{
    public int? ExecutionTimeoutSeconds { get; set; }

    public void Execute(SqlScript script) => Execute(script, null);

    public void Execute(SqlScript script, IDictionary<string, string>? variables)
    {
        log.LogInformation("Executing upgrade script '{0}'", script.Name);
        connectionManager.ExecuteCommandsWithManagedConnection(commandFactory =>
        {
            journal.EnsureTableExistsAndIsLatestVersion(commandFactory);
            if (script is IDbCommandUpgradeScript upgradeScript)
                upgradeScript.Execute(commandFactory, log);
            else
                ExecuteText(script.Contents, commandFactory);
            journal.StoreExecutedScript(script, commandFactory);
        });
    }

    public void VerifySchema()
    {
    }

    void ExecuteText(string contents, Func<IDbCommand> commandFactory)
    {
        using var command = commandFactory();
        command.CommandText = contents;
        if (ExecutionTimeoutSeconds != null)
            command.CommandTimeout = ExecutionTimeoutSeconds.Value;
        command.ExecuteNonQuery();
    }
}
