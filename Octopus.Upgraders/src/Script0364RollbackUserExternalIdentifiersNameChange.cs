/*
 * Finds User rows whose ExternalIdentifiers text contains "(built-in)", rewrites each
 * pipe-delimited identifier list, and saves it back to the same row; the export set is left
 * unchanged. Each identifier's provider is the text before its first colon. For providers in
 * ourProviders, the " (built-in)" suffix is removed, and a plain entry that also has a built-in
 * twin is dropped, so only one entry per provider remains. "Octopus - Username / Password
 * (built-in)" becomes "Octopus" when an "Octopus" entry exists, and that older "Octopus" entry is
 * dropped in its favour.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.CoreUtilities.Extensions;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0364RollbackUserExternalIdentifiersNameChange : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// Provider names are compared after " (built-in)" has been removed; identifiers whose provider
    /// is not listed are kept unchanged.
    /// </summary>
    private readonly List<string> ourProviders = new()
    {
        "Active Directory",
        "Octopus - Guest",
        "LDAP",
        "Octopus - Username / Password",
        "Azure AD",
        "Google Apps",
        "Octopus ID",
        "Okta"
    };

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        var usersWithExternalIdentifiers = GetUsersToUpdate(commandExecutor);
        foreach (var user in usersWithExternalIdentifiers)
        {
            // Example: "|Okta (built-in):abc|Okta:xyz|" becomes "|Okta:abc|" because the built-in
            // entry is renamed and its plain twin is dropped.
            var updatedIdentifiers = RollbackExternalIdentifiers(user);
            UpdateUser(commandExecutor, user.Id, updatedIdentifiers);
        }
    }
    
    private string RollbackExternalIdentifiers(IdAndIdentifier user)
    {
        var externalIdentifiersArray = Parse(user.ExternalIdentifiers);

        var updatedIdentifiers = new List<string>();

        foreach (var externalIdentifier in externalIdentifiersArray)
        {
            // Splits on every colon, but only the first part is treated as the provider; the
            // remaining parts are joined again with ":" so identifier values that contain colons
            // are kept.
            var fullId = externalIdentifier.Split(":").ToList();
            var identifierName = fullId.First();
            var identifierNameWithoutBuiltin = identifierName.Replace(" (built-in)", "");

            // Example: "Octopus - Username / Password (built-in):u1" next to an "Octopus:..."
            // entry becomes "Octopus:u1". With no "Octopus" entry, it falls through and becomes
            // "Octopus - Username / Password:u1".
            if (identifierName == "Octopus - Username / Password (built-in)" &&
                externalIdentifiersArray.Any(i => i.Split(":").ToList().First() == "Octopus"))
            {
                fullId.RemoveAt(0);
                var newId = fullId.Prepend("Octopus");
                updatedIdentifiers.Add(newId.StringJoin(":"));
                continue;
            }
            
            // This "Octopus" entry is replaced by the renamed built-in entry above, so keeping it
            // would leave two "Octopus" identifiers.
            if (identifierName == "Octopus" && externalIdentifiersArray.Any(i => i.Split(":").ToList().First() == "Octopus - Username / Password (built-in)"))
            {
                continue;
            }
            if (ourProviders.Contains(identifierNameWithoutBuiltin))
            {
                if (identifierName.Contains("(built-in)"))
                {
                    fullId.RemoveAt(0);
                    var newId = fullId.Prepend(identifierNameWithoutBuiltin);
                    updatedIdentifiers.Add(newId.StringJoin(":"));
                    continue;
                }

                // A plain entry survives only when no built-in twin exists; otherwise the renamed
                // twin takes its place.
                if (externalIdentifiersArray
                    .None(i => i.Split(":").ToList().First() == identifierNameWithoutBuiltin + " (built-in)"))
                {
                    updatedIdentifiers.Add(externalIdentifier);
                }

                continue;
            }

            updatedIdentifiers.Add(externalIdentifier);
        }

        // An empty result is stored as an empty string rather than "||".
        return updatedIdentifiers.None() ? string.Empty : UnParse(updatedIdentifiers);
    }

    private static void UpdateUser(IDbCommandExecutor commandExecutor, string id, string externalIdentifier)
    {
        var parameters = new Dictionary<string, object?>
        {
            { "externalIdentifiers", externalIdentifier },
            { "id", id }
        };
        commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[User] SET [ExternalIdentifiers] = @externalIdentifiers WHERE Id = @id", parameters);
    }
    
    /// <summary>
    /// A null value is treated as empty, and the blank segments from leading, trailing or doubled
    /// pipes are discarded.
    /// </summary>
    public static string[] Parse(string value) => (value ?? string.Empty).Split('|').Where(item => !string.IsNullOrWhiteSpace(item)).ToArray();
    private static string UnParse(IEnumerable<string> items) => $"|{string.Join("|", items)}|";
    
    class IdAndIdentifier
    {
        public IdAndIdentifier(IDataRecord record)
        {
            Id = (string)record["Id"];
            // The direct string cast depends on the query excluding NULL ExternalIdentifiers.
            ExternalIdentifiers = (string)record["ExternalIdentifiers"];
        }

        internal string Id { get; set; }
        
        internal string ExternalIdentifiers { get; set; }
    }
    
    /// <summary>
    /// The LIKE condition is only a coarse prefilter; a row matches if "(built-in)" appears
    /// anywhere in the text.
    /// </summary>
    private static IEnumerable<IdAndIdentifier> GetUsersToUpdate(IDbCommandExecutor commandExecutor)
    {
        return commandExecutor.Stream(
            @"
                SELECT Id, [ExternalIdentifiers]
                FROM [dbo].[User]
                WHERE [ExternalIdentifiers] IS NOT NULL AND [ExternalIdentifiers] LIKE '%(built-in)%'
              ",
            r => new IdAndIdentifier(r));
    }
}
