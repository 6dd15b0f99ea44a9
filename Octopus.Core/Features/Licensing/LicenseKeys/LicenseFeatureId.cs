using Octopus.TinyTypes;

namespace Octopus.Core.Features.Licensing.LicenseKeys;

/// <summary>The name under which a licence key lists a feature.</summary>
public class LicenseFeatureId : CaseInsensitiveStringTinyType
{
    public LicenseFeatureId(string value) : base(value)
    {
    }
}
