/*
 * Names of the variables for this provider, all under the Octopus.OctopusApprovals prefix: the
 * change request number and id, and the connection id and name.
 */
#nullable enable
namespace Octopus.Server.Extensibility.OctopusApprovals;

public static class SpecialVariables
{
    public static readonly string ChangeRequestNumber = "Octopus.OctopusApprovals.ChangeRequest.Number";
    public static readonly string ChangeRequestId = "Octopus.OctopusApprovals.ChangeRequest.Id";

    public class ConnectionParameters
    {
        public static readonly string Id = "Octopus.OctopusApprovals.Connection.Id";
        public static readonly string Name = "Octopus.OctopusApprovals.Connection.Name";
    }
}
