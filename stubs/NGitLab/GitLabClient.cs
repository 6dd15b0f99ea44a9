// Stand-in for NGitLab's client (NGitLab is not served): keeps the host and the access token that
// its callers hand it; no part calls the GitLab API through it yet.
namespace NGitLab;

public class GitLabClient : IGitLabClient
{
    public GitLabClient(string hostUrl, string apiToken)
    {
        HostUrl = hostUrl;
        ApiToken = apiToken;
    }

    public string HostUrl { get; }

    public string ApiToken { get; }
}
