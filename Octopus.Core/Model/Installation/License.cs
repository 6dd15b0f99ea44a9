using Octopus.Data.Model;

namespace Octopus.Core.Model.Installation;

/// <summary>The installed licence, one document with a fixed id.</summary>
public class License(string licenseText) : IId
{
    public const string CurrentId = "license-current";

    public string Id { get; private set; } = CurrentId;
    public string LicenseText { get; private set; } = licenseText;
}
