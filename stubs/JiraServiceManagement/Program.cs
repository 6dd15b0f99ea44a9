// Local replacement for Jira Service Management, run on its own:
//   dotnet run --project stubs/JiraServiceManagement -- --urls http://127.0.0.1:5010 --user alice@example.com:t0ken --desk ITOPS:IT Operations
// Each --user is "name:api token" (the Basic credentials it accepts); each --desk is "KEY:project name".
namespace JiraServiceManagement;

static class Program
{
    static async Task Main(string[] args)
    {
        var url = "http://127.0.0.1:5010";
        var users = new Dictionary<string, string>();
        var desks = new List<string>();
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            var value = args[i + 1];
            switch (args[i])
            {
                case "--urls": url = value; break;
                case "--user": users[value[..value.IndexOf(':')]] = value[(value.IndexOf(':') + 1)..]; break;
                case "--desk": desks.Add(value); break;
            }
        }

        await using var server = await LocalJiraServiceManagement.Start(users, desks, url);
        Console.WriteLine($"Jira Service Management replacement on {server.BaseAddress}");
        await server.WaitForShutdownAsync();
    }
}
