/*
 * Collects package version choices keyed by step name or package id, optionally with a package
 * reference name, plus a default version, then resolves the version to use.
 */
namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    public interface IPackageVersionResolver
    {
        void Add(string stepNameOrPackageIdAndVersion);
        void Add(string stepNameOrPackageId, string packageReferenceName, string packageVersion);
        void Default(string packageVersion);
        string ResolveVersion(string stepName, string packageId, string packageReferenceName);
        string ResolveVersion(string stepName, string packageId);
    }
}
