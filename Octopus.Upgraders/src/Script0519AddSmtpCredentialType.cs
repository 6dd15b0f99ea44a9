/*
 * Moves the SMTP login and password out of the top-level SmtpLogin and SmtpPassword properties in
 * the JSON of the 'smtp' Configuration row. They go into a nested Credentials object whose Type is
 * "UsernamePassword". A row that lacks either value is skipped and keeps its old shape.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0519AddSmtpCredentialType : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The innermost JSON_MODIFY adds Credentials first. JSON_QUERY marks the built text as
        // JSON, so it is inserted as an object and not as an escaped string. STRING_ESCAPE keeps
        // quotes or backslashes in the values from breaking that text. The two outer calls then
        // remove the old keys, since setting a path to NULL in lax mode deletes the property.
        commandExecutor.ExecuteNonQuery("""
               UPDATE [dbo].[Configuration]
                SET JSON = JSON_MODIFY(
                                JSON_MODIFY(
                                    JSON_MODIFY(
                                        JSON,
                                        '$.Credentials',
                                        JSON_QUERY(N'{"Type":"UsernamePassword","Username":"' +  STRING_ESCAPE(JSON_VALUE([Json], '$.SmtpLogin'), 'json') + '","Password":"' + STRING_ESCAPE(JSON_VALUE([Json], '$.SmtpPassword'), 'json') + '"}')
                                    ),
                                    '$.SmtpLogin', NULL 
                                ),
                                '$.SmtpPassword', NULL
                            )
                WHERE [Id] = 'smtp'
                  AND JSON_VALUE([Json], '$.SmtpLogin') IS NOT NULL
                  AND JSON_VALUE([Json], '$.SmtpPassword') IS NOT NULL;
            """);
    }
}
