/*
 * Enables machine RPC call retries only on a fresh installation, by writing a retry policy into
 * the single MachinePolicy JSON document. IsInitialInstall decides freshness from row counts.
 * UpgradeSql then reads that one document, edits it and writes it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0399EnableRpcRetriesForNewInstallations : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        if (!IsInitialInstall(commandExecutor))
            return;

        // Single throws unless exactly one row is read; IsInitialInstall has already required
        // exactly one policy.
        var machinePolicy = commandExecutor.Stream("SELECT [JSON] FROM [dbo].[MachinePolicy]", record => ((string)record["JSON"]).ParseJson()).Single();

        // All three durations are two and a half minutes. Json.NET writes these TimeSpan values as
        // the string 00:02:30.
        var machineRpcCallRetryPolicy = new JObject
        {
            { "Enabled", true },
            { "RetryDuration", TimeSpan.FromMinutes(2.5) },
            { "HealthyMachineHealthCheckRetryDuration", TimeSpan.FromMinutes(2.5) },
            { "UnHealthyMachineHealthCheckRetryDuration", TimeSpan.FromMinutes(2.5) }
        };

        // Replaces any MachineRpcCallRetryPolicy object the document already holds.
        machinePolicy["MachineRpcCallRetryPolicy"] = machineRpcCallRetryPolicy;

        // There is no WHERE clause, so every row is updated, which here is the single policy.
        commandExecutor.ExecuteNonQuery("UPDATE [dbo].[MachinePolicy] SET [JSON] = @json", new Dictionary<string, object>
        {
            { "json", machinePolicy.ToString(Formatting.None) }
        });
    }

    /// <summary>
    /// Returns true only when there are no projects, at most one space and exactly one machine
    /// policy.
    /// </summary>
    static bool IsInitialInstall(IDbCommandExecutor commandExecutor)
    {
        var projectsExist = commandExecutor.ExecuteScalar<int>("select count(*) from dbo.[Project]") > 0;
        if (projectsExist)
            return false;

        // Two or more spaces mean the install is not fresh; a single space still counts as fresh.
        var spacesExist = commandExecutor.ExecuteScalar<int>("select count(*) from dbo.[Space]") > 1;
        if (spacesExist)
            return false;

        // Zero policies or several policies both return false, which also keeps the Single call in
        // UpgradeSql from throwing.
        var machinePolicyExists = commandExecutor.ExecuteScalar<int>("select count(*) from dbo.[MachinePolicy]") == 1;
        if (!machinePolicyExists)
            return false;

        return true;
    }
}
