/*
 * The values that PackageReference.GetSelectionMode parses, ignoring case, from its SelectionMode
 * property; Immediate is used when the property is absent.
 */
namespace Octopus.Server.Extensibility.HostServices.Model;

public enum PackageSelectionMode
{
    Immediate,
    Deferred
}
