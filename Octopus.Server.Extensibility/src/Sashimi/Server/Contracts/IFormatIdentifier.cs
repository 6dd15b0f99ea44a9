namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts;

/// <summary>Tells the format of a template's text.</summary>
public interface IFormatIdentifier
{
    bool IsYaml(string template);
}
