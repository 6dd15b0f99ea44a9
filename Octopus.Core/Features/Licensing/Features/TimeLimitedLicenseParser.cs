using System;
using System.Xml.Linq;
using NodaTime.Text;
using Octopus.Core.Features.Licensing.LicenseKeys;

namespace Octopus.Core.Features.Licensing.Features;

/// <summary>
/// Reads a time-limited feature from its element in a licence key, whose ValidTo attribute holds
/// the last valid date as yyyy-MM-dd.
/// </summary>
public abstract class TimeLimitedLicenseParser
{
    public abstract LicenseFeatureId Id { get; }

    public abstract ILicenseFeature TryParse(XElement feature);

    protected NodaTime.LocalDate ExtractValidTo(XElement feature)
    {
        var text = feature.Attribute("ValidTo")?.Value
                   ?? throw new FormatException($"The licence feature '{Id}' has no ValidTo date.");
        return LocalDatePattern.Iso.Parse(text).Value;
    }
}
