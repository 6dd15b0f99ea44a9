/*
 * Exposes read-only flags reporting whether bundled tooling in general, and each of five specific
 * bundled tools, is deprecated.
 */
namespace Octopus.Server.Extensibility.HostServices.Deprecations
{
    public interface IDeprecationsApiService
    {
        bool IsBundledToolingDeprecated { get; }

        bool IsTFBundledToolDeprecated { get; }

        bool IsAwsCliBundledToolDeprecated { get; }

        bool IsAwsPsBundledToolDeprecated { get; }

        bool IsAzureCliBundledToolDeprecated { get; }

        bool IsAzurePsBundledToolDeprecated { get; }

    }
}
