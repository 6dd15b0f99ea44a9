/*
 * Optional container settings for an action: image, source feed and options, each nullable and
 * stored as given, so consumers must check each one.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.Feeds;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class ActionContainerDetailsDto
{
  public ActionContainerDetailsDto(string? image, ExecutionsFeedDto? feed, string? options)
  {
    Image = image;
    Feed = feed;
    Options = options;
  }

  public string? Image { get; }
  public ExecutionsFeedDto? Feed { get; }
  public string? Options { get; }
}
