namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts;

/// <summary>The kinds of document that an endpoint may refer to.</summary>
public enum DocumentType
{
    Account,
    Certificate,
    Proxy,
    WorkerPool
}
