/*
 * Names a commit author or committer; a blank or whitespace email falls back to the no-reply
 * address, and ToString prints "Unknown Author" when the name is empty.
 */
namespace Octopus.Git.Repositories;

public class CommitAuthor
{
    const string NoReplyOctopusEmail = "noreply@vendor.example";
    public static readonly CommitAuthor Octopus = new("Automation Service", NoReplyOctopusEmail);

    public CommitAuthor(string name, string email)
    {
        Name = name;
        Email = !string.IsNullOrWhiteSpace(email) ? email : NoReplyOctopusEmail;
    }

    public string Name { get; }

    public string Email { get; }

    public override string ToString() => (string.IsNullOrEmpty(Name) ? "Unknown Author" : Name) + $" <{Email}>";
}
