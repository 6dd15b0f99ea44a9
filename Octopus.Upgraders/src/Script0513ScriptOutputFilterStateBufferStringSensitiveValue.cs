/*
 * Encrypts the three script output filter buffers in Executions.ScriptOutputFilterState. Each row
 * is read with all three buffer columns, and each buffer is passed separately through the injected
 * encryption. A single UPDATE per row then writes all three back by Id. The export set is not
 * touched.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0513ScriptOutputFilterStateBufferStringSensitiveValue(IUpgradeScriptEncryption databaseEncryption) : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Values are read by ordinal, so indices 1 to 3 must follow the SELECT list order; the
        // DebugErrorString property carries the DebugState_BufferString column.
        var records = commandExecutor.Stream(@"SELECT
    [Id],
    [OutputState_BufferString],
    [ErrorState_BufferString],
    [DebugState_BufferString]
FROM
    [Executions].[ScriptOutputFilterState]",
            dataRecord => new Record
            {
                Id = dataRecord.GetString(0),
                OutputBufferString = dataRecord.GetString(1),
                ErrorBufferString = dataRecord.GetString(2),
                DebugErrorString = dataRecord.GetString(3)
            });

        foreach (var record in records)
        {
            var encryptedOutputBufferString = databaseEncryption.Encrypt(record.OutputBufferString);
            var encryptedErrorBufferString = databaseEncryption.Encrypt(record.ErrorBufferString);
            var encryptedDebugErrorString = databaseEncryption.Encrypt(record.DebugErrorString);

            // These keys must match the @ parameter names in the UPDATE below.
            var parameters = new Dictionary<string, object>
            {
                { "Id", record.Id },
                { "OutputState_BufferString", encryptedOutputBufferString },
                { "ErrorState_BufferString", encryptedErrorBufferString },
                { "DebugState_BufferString", encryptedDebugErrorString }
            };

            // Updating all three columns in one statement means a row is never left with only some
            // of its buffers encrypted by this step.
            commandExecutor.ExecuteNonQuery(@"UPDATE [Executions].[ScriptOutputFilterState]
SET [OutputState_BufferString] = @OutputState_BufferString,
    [ErrorState_BufferString] = @ErrorState_BufferString,
    [DebugState_BufferString] = @DebugState_BufferString
WHERE [Id] = @Id", parameters);
        }
    }

    private record Record
    {
        public required string Id { get; init; }
        public required string OutputBufferString { get; init; }
        public required string ErrorBufferString { get; init; }
        public required string DebugErrorString { get; init; }
    }
}
