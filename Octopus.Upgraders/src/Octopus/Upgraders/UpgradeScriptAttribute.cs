using System;

namespace Octopus.Upgraders;

/// <summary>
/// Marks an upgrade script, optionally with the major and minor version it was written for and the
/// release that first shipped it. Scripts are found by type, not by this attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UpgradeScriptAttribute : Attribute
{
    public UpgradeScriptAttribute()
    {
    }

    public UpgradeScriptAttribute(int major, int minor)
    {
        Major = major;
        Minor = minor;
    }

    public int Major { get; }
    public int Minor { get; }
    public string ReleasedVersion { get; set; }
}
