namespace Octopus.Server.Extensibility.HostServices.AI
{
    /// <summary>
    /// Where the server's language-model calls go: the AI proxy, or a model deployment reached
    /// directly when one is named.
    /// </summary>
    public interface IAIProxyConfiguration
    {
        string GetProxyUrl();

        /// <summary>Null or empty unless the server talks to a model deployment directly.</summary>
        string? GetDirectDeploymentName();
    }
}
