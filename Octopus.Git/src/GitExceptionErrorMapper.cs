using LibGit2Sharp;
using Octopus.Diagnostics.ExceptionErrorMapping;

namespace Octopus.Git;

public static class GitExceptionErrorMapper
{
    public static ExceptionErrorMapper Instance { get; } = new();

    static GitExceptionErrorMapper()
    {
        // Wrong username or token for this request.
        Instance.Register<LibGit2SharpException>(e => e.Message == "Invalid username or token. Password authentication is not supported for Git operations.",
            e => new ErrorInfo("The username or token used to authenticate with the Git Repository is invalid. Git provider reports that password authentication is not supported for Git operations.", ErrorKind.UserCorrectable, ErrorSafety.NeverSafe));
        
        // Returned when the Personal Access Token has expired.
        Instance.Register<LibGit2SharpException>(e => e.Message.Contains("Access Denied: The Personal Access Token used has expired"),
            e => new ErrorInfo($"The Personal Access Token used to authenticate with the Git Repository has expired.", ErrorKind.UserCorrectable, ErrorSafety.NeverSafe));
        
        // Returned when the Git Repository does not exist.
        Instance.Register<LibGit2SharpException>(e => e.Message.Contains("Repository not found"),
            e => new ErrorInfo("Git Repository not found.", ErrorKind.UserCorrectable, ErrorSafety.Safe));

        // Catch-all, to ensure we always have user-friendly messages back.
        Instance.Register<LibGit2SharpException>(e => new ErrorInfo(e.Message, ErrorKind.UserCorrectable, ErrorSafety.Safe));
    }
}
