namespace Octopus.Core.RelationalStorage;

/// <summary>The databases the server's data is kept in.</summary>
public enum StoragePartition
{
    Default,
    Kubernetes,
}
