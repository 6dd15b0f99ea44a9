/*
 * Percent-encodes a value with Uri.EscapeDataString for use in URLs.
 */
using Octopus.Server.Extensibility.HostServices.Web;

namespace Octopus.Server.Web;

class UrlEncoder : IUrlEncoder
{
    public string UrlEncode(string value) => Uri.EscapeDataString(value);
}
