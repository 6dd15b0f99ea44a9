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
}
