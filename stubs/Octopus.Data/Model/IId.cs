// Stand-in for Octopus.Data (a library of the product's maker, not served): a document keyed by a string id.
namespace Octopus.Data.Model;

public interface IId : IId<string>
{
}
