namespace Octopus.Core.Configuration;

/// <summary>The store of the server's retention policies, one document with a fixed id.</summary>
public static class RetentionPoliciesConfigurationStore
{
    public const string SingletonId = "retentionpolicies";
}
