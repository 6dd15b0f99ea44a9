// Stand-in for Octopus.Data (a library of the product's maker, not served): a document keyed by an id of the given type.
namespace Octopus.Data.Model;

public interface IId<out TKey>
{
    TKey Id { get; }
}
