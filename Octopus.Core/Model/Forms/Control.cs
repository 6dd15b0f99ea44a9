namespace Octopus.Core.Model.Forms;

/// <summary>The base of the stored Control kinds, told apart by their Type.</summary>
public abstract class Control
{
}
