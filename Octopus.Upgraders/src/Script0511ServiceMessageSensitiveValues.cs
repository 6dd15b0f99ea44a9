/*
 * Encrypts each stored service message property value. It reads every Id and Value from
 * Executions.ServiceMessageProperty, passes each Value through the injected encryption, and writes
 * the result back to the same row by Id. The export set is not touched.
 */
using System.Data;
using Octopus.Core.Extensions;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0511ServiceMessageSensitiveValues(IUpgradeScriptEncryption databaseEncryption) : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Columns are read by ordinal, so GetGuid(0) and GetString(1) must keep matching the order
        // of the SELECT list.
        var records = commandExecutor.Stream("SELECT [Id], [Value] FROM [Executions].[ServiceMessageProperty]", dataRecord => new Record
        {
            Id = dataRecord.GetGuid(0),
            Value = dataRecord.GetString(1)
        });

        foreach (var record in records)
        {
            var encryptedValue = databaseEncryption.Encrypt(record.Value);
            var parameters = new Dictionary<string, object>
            {
                { "Id", record.Id },
                { "Value", encryptedValue }
            };
            commandExecutor.ExecuteNonQuery("UPDATE [Executions].[ServiceMessageProperty] SET [Value] = @Value WHERE [Id] = @Id", parameters);
        }
    }

    private record Record
    {
        public required Guid Id { get; init; }
        public required string Value { get; init; }
    }
}
