/*
 * Collects package versions from arguments and answers which version a step's package should use.
 * Add and Default fill mutable state that ResolveVersion reads, so they must run before the
 * lookups. A later Add for the same key replaces the earlier version.
 */
namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    /// <summary>
    /// Holds the package versions given as delimited arguments ({Step or PackageId}:{Version} or
    /// {Step or PackageId}:{PackageReferenceName}:{Version}, or with '='), and answers lookups by step
    /// name, then package id, falling back to the default version.
    /// </summary>
    public class PackageVersionResolver : IPackageVersionResolver
    {
        /// <summary>
        /// Array order sets precedence: ':' is checked before '='.
        /// </summary>
        static readonly char[] Delimiters = { ':', '=' };
        /// <summary>
        /// Keyed by step name or package id, together with an optional reference name that is null
        /// when absent.
        /// </summary>
        readonly Dictionary<PackageKey, string> versions = new();
        /// <summary>
        /// Null until Default is called.
        /// </summary>
        string? defaultVersion;

        public void Add(string stepNameOrPackageIdAndVersion)
        {
            if (string.IsNullOrWhiteSpace(stepNameOrPackageIdAndVersion))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(stepNameOrPackageIdAndVersion));

            // Picks the first delimiter in array order that appears anywhere in the text. Example:
            // "Deploy=web:1.0" contains ':' and is split on ':' into "Deploy=web" and "1.0".
            var delimiter = Delimiters.Where(stepNameOrPackageIdAndVersion.Contains).Select(c => (char?)c).FirstOrDefault()
                            ?? throw new ArgumentException($"The package argument '{stepNameOrPackageIdAndVersion}' must use either the ':' or '=' delimiter.");
            // RemoveEmptyEntries drops empty pieces. Example: "Step::1.0" yields two parts and is
            // stored as a step with version "1.0".
            var parts = stepNameOrPackageIdAndVersion.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
            // Two parts mean step-or-id and version. Three parts add a reference name in the
            // middle. Any other count throws.
            switch (parts.Length)
            {
                case 2:
                    Add(parts[0], null, parts[1]);
                    break;
                case 3:
                    Add(parts[0], parts[1], parts[2]);
                    break;
                default:
                    throw new ArgumentException($"The package argument '{stepNameOrPackageIdAndVersion}' does not use the expected format of {{Step Name}}{delimiter}{{Version}} or {{Step Name}}{delimiter}{{Package Name}}{delimiter}{{Version}}");
            }
        }

        public void Add(string stepNameOrPackageId, string? packageReferenceName, string packageVersion)
        {
            // Empty reference names are turned into null, so "" and null store under the same key.
            versions[new PackageKey(stepNameOrPackageId, string.IsNullOrEmpty(packageReferenceName) ? null : packageReferenceName)] = packageVersion;
        }

        public void Default(string packageVersion)
        {
            defaultVersion = packageVersion;
        }

        public string ResolveVersion(string stepName, string packageId, string packageReferenceName)
        {
            var referenceName = string.IsNullOrEmpty(packageReferenceName) ? null : packageReferenceName;
            // Example: with "Deploy:2.0" added, ResolveVersion("Deploy", "pkg", null) returns
            // "2.0". If neither the step nor the package id matches, it returns the default, which
            // is null unless Default was called.
            return versions.GetValueOrDefault(new PackageKey(stepName, referenceName))
                   ?? versions.GetValueOrDefault(new PackageKey(packageId, referenceName))
                   ?? defaultVersion!;
        }

        public string ResolveVersion(string stepName, string packageId)
        {
            // Passes null as the reference name, which the three-argument overload treats as
            // having no reference name.
            return ResolveVersion(stepName, packageId, null!);
        }
    }
}
