/*
 * Concrete feed DTO that adds nothing to ExecutionsFeedDto; its constructor passes all five
 * arguments unchanged to the abstract base.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.Feeds;

public class ExecutionsBaseFeedDto : ExecutionsFeedDto
{
    public ExecutionsBaseFeedDto(string id, string name, string username, Data.Model.SensitiveString password, string feedUriForAcquisition) : base(id, name, username, password, feedUriForAcquisition)
    {
    }
}
