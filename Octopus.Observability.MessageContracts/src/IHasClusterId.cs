/*
 * Marks a type that exposes a read-only ClusterId.
 */
namespace Octopus.Observability.MessageContracts;

public interface IHasClusterId
{
    ClusterId ClusterId { get; }
}
