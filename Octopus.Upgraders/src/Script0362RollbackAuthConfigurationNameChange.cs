/*
 * Moves authentication configuration records in dbo.ExtensionConfiguration from their "-builtin-"
 * ids back to the plain ids and gives them the short names from the map. For each entry it works
 * out the built-in id and skips the entry if no such record exists. Otherwise it deletes any
 * record at the plain id, copies the built-in record there under the new name, and deletes the
 * built-in record. The export set is not changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0362RollbackAuthConfigurationNameChange : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Do nothing
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            var authConfigs = new Dictionary<string, string>
            {
                { "authentication-guest", "Guest" },
                { "authentication-usernamepassword", "UsernamePassword" },
                { "authentication-ldap", "LDAP" },
                { "authentication-directoryservices", "DirectoryServices" },
                { "authentication-aad", "AzureAD" },
                { "authentication-googleapps", "GoogleApps" },
                { "authentication-octopusid", "OctopusID" },
                { "authentication-od", "Okta" }
            };

            foreach (var (id, newName) in authConfigs)
            {
                // Replace inserts "builtin-" after the hyphen, so "authentication-ldap" becomes
                // "authentication-builtin-ldap"; the Okta entry is the exception, where
                // "authentication-od" maps to "authentication-builtin-okta" instead.
                var newId = id.Replace("-", "-builtin-");
                if (id == "authentication-od")
                {
                    newId = "authentication-builtin-okta";
                }
                // This is continue, not return. A missing built-in record skips only this entry,
                // so the entries after it are still processed.
                if (!RecordExists(commandExecutor, newId))
                {
                    continue;
                }
                // Deleting the plain id first means the copy cannot leave two rows with that id,
                // and the built-in row is removed only after its data has been copied.
                Clear(commandExecutor, id);
                Copy(commandExecutor, newId, id, newName);
                Clear(commandExecutor, newId);
            }
        }

        bool RecordExists(IDbCommandExecutor commandExecutor, string id)
        {
            var parameters = new Dictionary<string, object>
            {
                { "id", id },
            };

            // Returns true when the query yields a row; with no row, FirstOrDefault gives 0, so
            // the result is false.
            return commandExecutor
                .Stream<int>(
                    "SELECT 1 FROM [dbo].[ExtensionConfiguration] WHERE id = @id;",
                    record => (int)record[0],
                    parameters)
                .ToArray()
                .FirstOrDefault() == 1;
        }

        void Clear(IDbCommandExecutor commandExecutor, string id)
        {
            var parameters = new Dictionary<string, object>
            {
                { "id", id }
            };
            commandExecutor.ExecuteNonQuery(
                "DELETE FROM [dbo].[ExtensionConfiguration] WHERE id = @id;",
                parameters);
        }

        /// <summary>
        /// Inserts a new row keyed newId, with Name set to newName and ExtensionAuthor and JSON
        /// copied from the row whose Id is id; if no row matches, nothing is inserted.
        /// </summary>
        void Copy(IDbCommandExecutor commandExecutor, string id, string newId, string newName)
        {
            var parameters = new Dictionary<string, object>()
            {
                { "id", id },
                { "newId", newId },
                { "newName", newName }
            };
            commandExecutor.ExecuteNonQuery(
                @"
INSERT INTO [dbo].[ExtensionConfiguration] (Id, Name, ExtensionAuthor, [JSON])
SELECT @newId, @newName, ExtensionAuthor, [JSON]
FROM [dbo].[ExtensionConfiguration]
WHERE Id = @id
",
                parameters);
        }
    }
}
