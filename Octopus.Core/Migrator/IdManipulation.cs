namespace Octopus.Core.Migrator;

/// <summary>Reads the ids that older documents carried only inside their own id.</summary>
public static class IdManipulation
{
    const string DeploymentProcessPrefix = "deploymentprocess-";

    /// <summary>"deploymentprocess-Projects-1" (or a snapshot of it, "…-snapshot-…") belongs to "Projects-1".</summary>
    public static string? OwnerFromDeploymentProcessId(string deploymentProcessId)
    {
        if (!deploymentProcessId.StartsWith(DeploymentProcessPrefix, System.StringComparison.OrdinalIgnoreCase))
            return null;
        var owner = deploymentProcessId[DeploymentProcessPrefix.Length..];
        var snapshot = owner.IndexOf("-snapshot-", System.StringComparison.OrdinalIgnoreCase);
        return snapshot < 0 ? owner : owner[..snapshot];
    }

    /// <summary>A snapshot's id: its owner's id and a hash of its content, so equal snapshots of one owner share an id.</summary>
    public static string GenerateSnapshotId(string ownerIdString, object snapshot)
        => $"{ownerIdString}-snapshot-{System.Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(snapshot))))[..12].ToLowerInvariant()}";
}
