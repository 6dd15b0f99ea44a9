// Stand-in for NGitLab's client interface (NGitLab is not served): the parts only create a client.
namespace NGitLab;

public interface IGitLabClient
{
}
