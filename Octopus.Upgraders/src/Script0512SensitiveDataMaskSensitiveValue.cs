/*
 * Encrypts the LastSearchPath stored in each row of
 * Executions.SensitiveDataMaskState<WriteEventArgs>. It reads the rows that have a path, passes
 * each path through the injected encryption, and writes it back by string Id.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0512SensitiveDataMaskSensitiveValue(IUpgradeScriptEncryption databaseEncryption) : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The angle brackets are part of the bracketed table name. Because of the IS NOT NULL
        // filter, rows without a path are never read and keep their NULL.
        var records = commandExecutor.Stream("SELECT [Id], [LastSearchPath] FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>] WHERE [LastSearchPath] IS NOT NULL", dataRecord => new Record
        {
            Id = dataRecord.GetString(0),
            LastSearchPath = dataRecord.GetString(1)
        });

        foreach (var record in records)
        {
            var encryptedValue = databaseEncryption.Encrypt(record.LastSearchPath);
            var parameters = new Dictionary<string, object>
            {
                { "Id", record.Id },
                { "LastSearchPath", encryptedValue }
            };

            commandExecutor.ExecuteNonQuery("UPDATE [Executions].[SensitiveDataMaskState<WriteEventArgs>] SET [LastSearchPath] = @LastSearchPath WHERE [Id] = @Id", parameters);
        }
    }

    private record Record
    {
        public required string Id { get; init; }
        public required string LastSearchPath { get; init; }
    }
}
