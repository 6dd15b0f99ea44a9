/*
 * Holds the ref name prefixes and ordinal, case-sensitive checks for them, used to classify ref
 * strings; any branch or tag name also passes the general refs/ check.
 */
using System;

namespace Octopus.Git;

public static class GitConstants
{
    public const string RefsPrefix = "refs/";
    public const string BranchRefPrefix = "refs/heads/";
    public const string TagRefPrefix = "refs/tags/";

    public static bool HasBranchPrefix(string name) => name.StartsWith(BranchRefPrefix, StringComparison.Ordinal);

    public static bool HasTagPrefix(string name) => name.StartsWith(TagRefPrefix, StringComparison.Ordinal);

    public static bool HasRefPrefix(string name) => name.StartsWith(RefsPrefix, StringComparison.Ordinal);
}
