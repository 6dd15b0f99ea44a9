/*
 * Encodes a string for use in a URL.
 */
namespace Octopus.Server.Extensibility.HostServices.Web
{
    public interface IUrlEncoder
    {
        string UrlEncode(string value);
    }
}
