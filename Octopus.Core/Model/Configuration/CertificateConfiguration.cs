using Octopus.Data.Model;

namespace Octopus.Core.Model.Configuration;

/// <summary>The server's own certificate, one document with a fixed id.</summary>
public class CertificateConfiguration(string id, string thumbprint) : IId
{
    public const string GlobalId = "certificate-global";

    public string Id { get; private set; } = id;
    public string Thumbprint { get; private set; } = thumbprint;
}
