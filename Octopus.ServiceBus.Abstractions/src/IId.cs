/*
 * Exposes an Id. It is covariant, so IId<string> converts to IId<object>.
 */
namespace Octopus.ServiceBus.Abstractions;

public interface IId<out TId>
{
    TId Id { get; }
}
