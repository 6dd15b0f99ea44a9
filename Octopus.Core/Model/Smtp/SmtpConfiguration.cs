using Octopus.Data.Model;

namespace Octopus.Core.Model.Smtp;

/// <summary>The mail server the server sends through, one document with a fixed id.</summary>
public class SmtpConfiguration : IId
{
    public const string SingletonId = "smtp";

    public string Id { get; private set; } = SingletonId;
    public string? SmtpHost { get; set; }
    public int SmtpPort { get; set; }
    public string? SendEmailFrom { get; set; }
}
