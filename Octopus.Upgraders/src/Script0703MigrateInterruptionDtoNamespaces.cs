/*
 * Rewrites assembly-qualified type names inside queued ExecutionsEndpoint message bodies,
 * replacing three old StartExecution DTO names with names under Core.MessageContracts. UpgradeSql
 * streams candidate rows picked by a LIKE on the body text and applies each TypeMappings entry by
 * plain string replacement. It writes back, by Id, only the bodies that changed.
 * ConvertBodyToString decodes UTF-8 and strips a leading byte-order mark before matching.
 */
using System.Data;
using System.Text;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0703MigrateInterruptionDtoNamespaces : UpgradeScript
{
    /// <summary>
    /// Keys and values are full assembly-qualified names, including the assembly part after the
    /// comma, so a bare type name without that suffix is not rewritten.
    /// </summary>
    private static readonly Dictionary<string, string> TypeMappings = new()
    {
        {
            "Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.ManualInterventionInterruptionDto, Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus",
            "Octopus.Core.MessageContracts.ServiceBus.ManualInterventionInterruptionDto, Octopus.Core.MessageContracts.ServiceBus"
        },
        {
            "Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.UserDto, Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus",
            "Octopus.Core.MessageContracts.ServiceBus.UserDto, Octopus.Core.MessageContracts.ServiceBus"
        },
        {
            "Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.InterruptionDto, Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus",
            "Octopus.Core.MessageContracts.ServiceBus.InterruptionDto, Octopus.Core.MessageContracts.ServiceBus"
        }
    };

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // nothing to do
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The SQL LIKE only narrows the candidates; the C# loop decides what actually changes.
        // Body is read as raw bytes and may be NULL.
        var messages = commandExecutor.Stream(
            """
            SELECT [Id], [Body]
            FROM [NSB].[ExecutionsEndpoint]
            WHERE CONVERT(VARCHAR(MAX), [Body]) like '%Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution%'
            """,
            reader => new NsbMessage
            {
                Id = reader.GetGuid(0),
                Body = reader.IsDBNull(1) ? null : (byte[])reader.GetValue(1)
            });

        foreach (var message in messages)
        {
            // A NULL body has nothing to rewrite and is skipped without an update.
            if (message.Body == null)
                continue;

            var bodyText = ConvertBodyToString(message.Body);
            var updated = false;

            foreach (var (oldType, newType) in TypeMappings)
            {
                // Contains only decides whether to set the updated flag; Replace then rewrites
                // every occurrence of the old name in the body.
                if (!bodyText.Contains(oldType))
                    continue;

                bodyText = bodyText.Replace(oldType, newType);
                updated = true;
            }

            // Rows that matched the LIKE but none of the full names are left untouched.
            if (!updated)
                continue;

            // The rewritten body is saved as UTF-8 without a byte-order mark, even if the original
            // had one.
            var updatedBody = Encoding.UTF8.GetBytes(bodyText);

            commandExecutor.ExecuteNonQuery(
                "UPDATE [NSB].[ExecutionsEndpoint] SET [Body] = @Body WHERE [Id] = @Id",
                new Dictionary<string, object>
                {
                    ["@Body"] = updatedBody,
                    ["@Id"] = message.Id
                });
        }
    }

    private static string ConvertBodyToString(byte[] body)
    {
        var text = Encoding.UTF8.GetString(body);

        if (text.Length >= 1 && text[0] == '\uFEFF')
            return text[1..];

        return text;
    }

    /// <summary>
    /// Holds one row from the streaming query: the message Id and its raw body bytes.
    /// </summary>
    private class NsbMessage
    {
        public Guid Id { get; set; }
        public byte[]? Body { get; set; }
    }
}
