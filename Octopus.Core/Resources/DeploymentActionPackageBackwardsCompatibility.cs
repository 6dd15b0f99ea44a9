using System.Linq;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Model.Packages;
using Octopus.Core.Model.Projects;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Variables;
using Octopus.Variables.Special;

namespace Octopus.Core.Resources;

/// <summary>
/// Older actions and step templates named their package in their properties; now it is their
/// primary package reference. A deploy-a-release action takes its "package" (the project) from the
/// server's own project feed.
/// </summary>
public static class DeploymentActionPackageBackwardsCompatibility
{
    /// <summary>The package reference a migrated primary package is named by.</summary>
    public static readonly PackageReferenceIdOrName MigratedPrimaryPackageKnownId = new(string.Empty);

    public static void PolyfillPackages(OctopusProjectFeed projectFeed, DeploymentAction action)
        => Polyfill(projectFeed, action.Packages, action.Properties, action.IsDeployReleaseAction());

    public static void PolyfillPackages(OctopusProjectFeed projectFeed, ActionTemplate template)
        => Polyfill(projectFeed, template.Packages, template.Properties, false);

    static void Polyfill(OctopusProjectFeed projectFeed, PackageReferenceCollection packages, PropertiesDictionary properties, bool isDeployRelease)
    {
        if (packages.PrimaryPackage != null)
            return;

        var packageId = isDeployRelease ? Value(properties, SpecialVariables.Action.DeployRelease.ProjectId) : Value(properties, SpecialVariables.Action.Package.PackageId);
        if (string.IsNullOrEmpty(packageId))
            return;

        packages.Add(new PackageReference
        {
            PackageId = packageId,
            FeedId = isDeployRelease ? projectFeed.Id : Value(properties, SpecialVariables.Action.Package.FeedId)
        });
        properties.Remove(SpecialVariables.Action.Package.PackageId);
        properties.Remove(SpecialVariables.Action.Package.FeedId);
    }

    static string? Value(PropertiesDictionary properties, string name) => properties.TryGetValue(name, out var value) ? value.Value : null;
}
