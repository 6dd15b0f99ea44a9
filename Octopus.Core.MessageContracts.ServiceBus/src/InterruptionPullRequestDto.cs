/*
 * Identifies a pull request by repository and pull request links, title and number.
 */
namespace Octopus.Core.MessageContracts.ServiceBus
{
    public record InterruptionPullRequestDto(
        Uri RepositoryUri,
        Uri PullRequestUri,
        string PullRequestTitle,
        long PullRequestNumber);
}
