/*
 * Rewrites the JSON of 'MigrationImport' server tasks. ArgumentsShouldBeUpgraded chooses the rows
 * whose Arguments still hold a MigrationResource object. UpgradeArguments renames that key to
 * MigrationImportProperties and encrypts its Password. Only the changed rows are written back by
 * Id. Rows converted on an earlier run no longer contain MigrationResource, so they are skipped.
 */
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0372ServerTaskImportArgumentsUpgrade : UpgradeScript
    {
        /// <summary>
        /// Holds one ServerTask row's Id and its raw JSON.
        /// </summary>
        record Record(string Id, string Json)
        {
            internal static Record FromDataRecord(System.Data.IDataRecord dataRecord) => new((string)dataRecord["Id"], (string)dataRecord["JSON"]);
        }

        private readonly IUpgradeScriptEncryption encryptor;

        public Script0372ServerTaskImportArgumentsUpgrade(IUpgradeScriptEncryption encryptor)
        {
            this.encryptor = encryptor;
        }

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            var records = commandExecutor.Stream("SELECT [Id], [JSON] from [dbo].[ServerTask] where Name = 'MigrationImport'", Record.FromDataRecord);
            foreach (var record in records)
            {
                var json = JObject.Parse(record.Json);
                if (ArgumentsShouldBeUpgraded(json))
                {
                    UpgradeArguments(json);

                    // The row is updated by Id with the rewritten document. JObject.ToString()
                    // produces indented text.
                    commandExecutor.ExecuteNonQuery("UPDATE [dbo].[ServerTask] SET [JSON] = @json WHERE [Id] = @id",
                        new Dictionary<string, object>
                        {
                            ["id"] = record.Id,
                            ["json"] = json.ToString()
                        });
                }
            }
        }

        /// <summary>
        /// Accepts only an Arguments object that still contains a MigrationResource object. This
        /// guarantees that the casts in UpgradeArguments succeed, and it excludes rows already
        /// converted.
        /// </summary>
        static bool ArgumentsShouldBeUpgraded(JObject import)
        {
            static bool ArgumentsHaveAlreadyBeenConverted(JObject @object) => !@object.ContainsKey("MigrationResource");

            if (!import.ContainsKey("Arguments")) return false;
            if (import["Arguments"].Type != JTokenType.Object) return false;

            var arguments = (JObject)import["Arguments"];
            if (ArgumentsHaveAlreadyBeenConverted(arguments)) return false;

            if (arguments["MigrationResource"].Type != JTokenType.Object) return false;
            return true;
        }

        void UpgradeArguments(JObject import)
        {
            var arguments = (JObject)import["Arguments"];
            // The token moves to the new key before the old key is removed. Password is the only
            // property encrypted here.
            arguments["MigrationImportProperties"] = arguments["MigrationResource"];
            arguments.Remove("MigrationResource");

            var properties = (JObject)arguments["MigrationImportProperties"];
            EncryptProperty(properties, "Password");
        }
        
        /// <summary>
        /// Only an absent key is skipped. Any value that is present is read as a string and
        /// replaced by the result of Encrypt.
        /// </summary>
        void EncryptProperty(JObject properties, string key)
        {
            if (!properties.ContainsKey(key)) return;
            var plaintext = properties[key].Value<string>();
            var ciphertext = encryptor.Encrypt(plaintext);
            properties[key] = ciphertext;
        }
    }
}
