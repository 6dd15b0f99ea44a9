namespace Octopus.Server.MessageContracts.Base.HttpRoutes;

/// <summary>The HTTP method of a route; routes name it either as Post or as POST.</summary>
public sealed class HttpMethod
{
    public static readonly HttpMethod Post = new("POST");

    public static HttpMethod POST => Post;

    HttpMethod(string method)
    {
        Method = method;
    }

    public string Method { get; }

    public override string ToString() => Method;
}
