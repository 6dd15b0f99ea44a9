/*
 * Throws when the export set records a script name that no current script has; names not yet
 * recorded are allowed, since they are the pending upgrades. For example, recorded {A, B, X}
 * against scripts {A, B, C} fails and lists X.
 */
using System.Linq;
using Octopus.Shared;

namespace Octopus.Upgraders;

public class SchemaVersionsValidator
{
    /// <exception cref="ControlledFailureException">Thrown if an unexpected schema has been given</exception>
    public void ThrowIfSchemaUnexpected(UpgradeScript[] upgradeScripts, string[] schemaVersions)
    {
        var unmatchedSchemaVersions = schemaVersions.ToHashSet();
        var candidateSchemaVersions = upgradeScripts
            .Select(u => u.Name)
            .ToHashSet();

        unmatchedSchemaVersions.ExceptWith(candidateSchemaVersions);

        if (unmatchedSchemaVersions.Count > 0)
            throw new ControlledFailureException("Unexpected upgrade history detected. You probably need to upgrade to a later version of Octopus Server. "
                                                 + $"Extra upgrade script(s) found: {string.Join(", ", unmatchedSchemaVersions)}");
    }
}
