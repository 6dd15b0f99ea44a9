/*
 * Says whether an instance's deployment is live, waiting or unavailable.
 */
namespace Octopus.Observability.Models;

public enum ApplicationInstanceDeploymentStatus
{
    Live,
    Waiting,
    Unavailable,
}
