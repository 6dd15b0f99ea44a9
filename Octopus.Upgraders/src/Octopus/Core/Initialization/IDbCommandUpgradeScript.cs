/*
 * Named upgrade step that runs commands built from the given factory, logging to the log.
 */
using System;
using System.Data;
using DbUp.Engine.Output;

namespace Octopus.Core.Initialization;

public interface IDbCommandUpgradeScript
{
    string Name { get; }

    void Execute(Func<IDbCommand> commandFactory, IUpgradeLog log);
}
