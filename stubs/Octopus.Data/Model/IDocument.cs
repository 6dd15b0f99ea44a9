// Stand-in for Octopus.Data (a library of the product's maker, not served): a named document keyed by a string id.
namespace Octopus.Data.Model;

public interface IDocument : IDocument<string>, IId
{
}
