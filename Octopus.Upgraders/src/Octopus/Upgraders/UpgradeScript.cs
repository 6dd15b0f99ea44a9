/*
 * Base for scripts that DbUp sees as SQL scripts with empty contents, named after the concrete
 * class. Execute runs them as code instead, wrapping the given command factory in a
 * DbCommandExecutor for UpgradeSql.
 */
using System;
using System.Data;
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders;

public abstract class UpgradeScript : SqlScript, IDbCommandUpgradeScript
{
    public abstract void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context);

    public abstract void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log);

    protected UpgradeScript() : base("", null)
    {
    }

    public override string Name => GetType().Name;

    public void Execute(Func<IDbCommand> commandFactory, IUpgradeLog log)
    {
        UpgradeSql(new DbCommandExecutor(commandFactory), log);
    }
}
