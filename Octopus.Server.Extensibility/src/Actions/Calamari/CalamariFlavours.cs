namespace Octopus.Extensibility.Actions.Calamari;

/// <summary>The builds of the script runner that a command can ask for.</summary>
public static class CalamariFlavours
{
    public const string CalamariStandard = "Calamari";
}
