/*
 * Change request model whose ChangeNumber is formed from the server task id.
 */
using Octopus.Server.Extensibility.ITSM.Core.Model;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.OctopusApprovals.Model;

public class OctopusApprovalsCreateChangeRequest : CreateChangeRequest
{
    string serverTaskIdNumber;

    public OctopusApprovalsCreateChangeRequest(string description, string type, ServerTaskId serverTaskId) : base(description, type)
    {
        // Strips every occurrence of the prefix, so ServerTasks-123 gives 123 and ChangeNumber
        // OCT123; an id without the prefix is used whole.
        serverTaskIdNumber = serverTaskId.Value.Replace("ServerTasks-", string.Empty);
    }

    public string ChangeNumber => $"OCT{serverTaskIdNumber}";
}
