using System;

namespace Octopus.Server.MessageContracts.Attributes;

/// <summary>
/// Marks a settings property whose form offers a connectivity test: the title of the test, the
/// API path it posts to, and the names of the sibling properties sent with it.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class AllowConnectivityCheckAttribute : Attribute
{
    public AllowConnectivityCheckAttribute(string title, string url, params string[] dependsOnPropertyNames)
    {
        Title = title;
        Url = url;
        DependsOnPropertyNames = dependsOnPropertyNames;
    }

    public string Title { get; }
    public string Url { get; }
    public string[] DependsOnPropertyNames { get; }
}
