/*
 * Rewrites the JSON of 'MigrationPartialExport' server tasks. Each row is parsed, and if
 * ArgumentsShouldBeUpgraded accepts it, UpgradeArguments renames Arguments.MigrationResource to
 * MigrationPartialExportProperties and encrypts its Password and DestinationApiKey through the
 * injected encryption service. Only rows that were changed are written back. Because converted
 * rows no longer hold MigrationResource, running the script again skips them.
 */
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0371ServerTaskPartialExportArgumentsUpgrade : UpgradeScript
{
    /// <summary>
    /// Holds one ServerTask row's Id and its raw JSON.
    /// </summary>
    private record Record(string Id, string Json)
    {
        internal static Record FromDataRecord(System.Data.IDataRecord dataRecord)
            => new((string)dataRecord["Id"], (string)dataRecord["JSON"]);
    }

    private readonly IUpgradeScriptEncryption databaseUpgradeScriptEncryption;

    public Script0371ServerTaskPartialExportArgumentsUpgrade(IUpgradeScriptEncryption databaseUpgradeScriptEncryption)
    {
        this.databaseUpgradeScriptEncryption = databaseUpgradeScriptEncryption;
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        var records = commandExecutor.Stream("SELECT [Id], [JSON] from [dbo].[ServerTask] where Name = 'MigrationPartialExport'", Record.FromDataRecord);
        foreach (var record in records)
        {
            var json = JObject.Parse(record.Json);
            if (ArgumentsShouldBeUpgraded(json))
            {
                UpgradeArguments(json);
                // Newtonsoft's JObject.ToString() writes indented JSON, so the stored text changes
                // its layout as well as its content.
                commandExecutor.ExecuteNonQuery("UPDATE [dbo].[ServerTask] SET [JSON] = @json WHERE [Id] = @id", new Dictionary<string, object>
                {
                    ["id"] = record.Id,
                    ["json"] = json.ToString()
                });
            }
        }
    }

    /// <summary>
    /// The caller must have passed this object through ArgumentsShouldBeUpgraded, which guarantees
    /// that both casts below succeed.
    /// </summary>
    void UpgradeArguments(JObject export)
    {
        var arguments = (JObject)export["Arguments"];
        // The same token is moved under the new key, and the old key is then removed.
        arguments["MigrationPartialExportProperties"] = arguments["MigrationResource"];
        arguments.Remove("MigrationResource");

        var properties = (JObject)arguments["MigrationPartialExportProperties"];
        EncryptProperty(properties, "Password");
        EncryptProperty(properties, "DestinationApiKey");
    }

    /// <summary>
    /// Replaces a string property with its ciphertext in place. An absent key, a JSON null, or an
    /// empty string is left as it is.
    /// </summary>
    void EncryptProperty(JObject properties, string key)
    {
        if (!properties.ContainsKey(key))
        {
            return;
        }

        var plaintext = properties[key].Value<string>();
        if (string.IsNullOrEmpty(plaintext))
        {
            return;
        }
        var ciphertext = databaseUpgradeScriptEncryption.Encrypt(plaintext);
        properties[key] = ciphertext;
    }

    /// <summary>
    /// Returns true only when Arguments is an object that still contains a MigrationResource
    /// object. A missing key, a wrong token type, or an already-renamed shape returns false.
    /// </summary>
    static bool ArgumentsShouldBeUpgraded(JObject export)
    {
        static bool ArgumentsHaveAlreadyBeenConverted(JObject @object) =>
            !@object.ContainsKey("MigrationResource");

        if (!export.ContainsKey("Arguments")) return false;
        if (export["Arguments"].Type != JTokenType.Object) return false;

        var arguments = (JObject)export["Arguments"];
        if (ArgumentsHaveAlreadyBeenConverted(arguments)) return false;

        // A null or scalar MigrationResource is also rejected, which keeps UpgradeArguments from
        // casting it to JObject.
        if (arguments["MigrationResource"].Type != JTokenType.Object) return false;
        return true;
    }
}
