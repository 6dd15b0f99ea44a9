/*
 * Declares asynchronous start and stop operations for a shared web host lifetime.
 */
namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Web
{
    public interface IShareWebHostLifetime
    {
        System.Threading.Tasks.Task StartAsync();

        System.Threading.Tasks.Task StopAsync();
    }
}
