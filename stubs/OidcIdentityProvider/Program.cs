// Stand-in for an outside OpenID Connect identity provider, run on its own:
//   dotnet run --project stubs/OidcIdentityProvider -- --urls http://127.0.0.1:5005 --client octopus --user alice
// Each --client is "id" or "id:secret"; each --user is a user name (its email is name@example.com).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OidcIdentityProvider;

static class Program
{
    static async Task Main(string[] args)
    {
        var url = "http://127.0.0.1:5005";
        var clients = new List<LocalClient>();
        var users = new List<LocalUser>();
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            var value = args[i + 1];
            switch (args[i])
            {
                case "--urls": url = value; break;
                case "--client": clients.Add(new LocalClient(value.Split(':')[0], value.Contains(':') ? value[(value.IndexOf(':') + 1)..] : null)); break;
                case "--user": users.Add(new LocalUser(value, value, $"{value}@example.com", value)); break;
            }
        }

        await using var provider = await LocalIdentityProvider.StartAsync(url, clients, users);
        Console.WriteLine($"OpenID Connect identity provider stand-in, issuer {provider.Issuer}");
        await provider.WaitForShutdownAsync();
    }
}
