using Octopus.Server.MessageContracts.Git;

namespace Octopus.Git;

public static class GitRefExtensionMethods
{
    /// <summary>
    /// Order matters: a commit-shaped value wins first, then tag and branch prefixes before the
    /// general "refs/" check, since both start with it. Anything without a prefix is taken as a
    /// branch, so "main" becomes a branch.
    /// </summary>
    public static GitRef ToGitRef(this string value) => GitCommit.LooksLikeACommit(value) ? value.ToGitCommit()!
        : GitConstants.HasTagPrefix(value) ? value.ToGitTag()!
        : GitConstants.HasBranchPrefix(value) ? value.ToGitBranch()!
        : GitConstants.HasRefPrefix(value) ? value.ToGitNamedRef()!
        : value.ToGitBranch()!;

    /// <summary>
    /// Returns the full ref for a <see cref="GitRef" /> when possible.
    /// Example: 882dfdc2aca8aa44bca53b23edb17cab6a65338e => 882dfdc2aca8aa44bca53b23edb17cab6a65338e
    /// Example: refs/heads/f1b3f46fe5e027af0d059a6f3cb7a07309a1f491 => refs/heads/f1b3f46fe5e027af0d059a6f3cb7a07309a1f491
    /// Example: refs/heads/main => refs/heads/main
    /// Example: refs/tags/1.2.3 => refs/tags/1.2.3
    /// Example: main => refs/heads/main
    /// Example: refs/main => refs/heads/refs/main
    /// </summary>
    /// <param name="gitRef"></param>
    /// <returns></returns>
    public static string ToCanonicalName(this GitRef gitRef)
    {
        var name = gitRef.Value;
        return gitRef switch
        {
            GitCommit => name, // It is a commit.
            GitBranch => GitConstants.HasBranchPrefix(name) ? name : $"{GitConstants.BranchRefPrefix}{name}",
            GitTag => GitConstants.HasTagPrefix(name) ? name : $"{GitConstants.TagRefPrefix}{name}",
            GitNamedRef => GitConstants.HasRefPrefix(name) ? name : $"{GitConstants.RefsPrefix}{name}",
            _ => name // It is just a string
        };
    }
    
    /// <summary>
    /// Returns the short name for a <see cref="GitRef" /> when possible.
    /// Example: 882dfdc2aca8aa44bca53b23edb17cab6a65338e => 882dfdc2aca8aa44bca53b23edb17cab6a65338e
    /// Example: refs/heads/f1b3f46fe5e027af0d059a6f3cb7a07309a1f491 => f1b3f46fe5e027af0d059a6f3cb7a07309a1f491
    /// Example: refs/heads/main => main
    /// Example: refs/tags/1.2.3 => 1.2.3
    /// Example: main => main
    /// Example: refs/main => main
    /// </summary>
    /// <param name="gitRef"></param>
    /// <returns></returns>
    public static string ToShortName(this GitRef gitRef)
    {
        var name = gitRef.Value;
        return gitRef switch
        {
            GitCommit => name, // It is a commit, there is no prefix.
            GitBranch => GitConstants.HasBranchPrefix(name) ? name[GitConstants.BranchRefPrefix.Length..] : name,
            GitTag => GitConstants.HasTagPrefix(name) ? name[GitConstants.TagRefPrefix.Length..] : name,
            GitNamedRef => GitConstants.HasRefPrefix(name) ? name[GitConstants.RefsPrefix.Length..] : name,
            _ => name // It is just a string
        };
    }

    /// <summary>
    /// Named refs have no own label and fall to "GitRef".
    /// </summary>
    public static string GetRefTypeName(this GitRef gitRef)
    {
        return gitRef switch
        {
            GitCommit => "Commit",
            GitBranch => "Branch",
            GitTag => "Tag",
            _ => "GitRef"
        };
    }
}
