// Stand-in for Octopus.Data (a library of the product's maker, not served): a settings document,
// kept under a fixed id.
namespace Octopus.Data.Model.Configuration;

public interface IConfigurationDocument : IId
{
}
