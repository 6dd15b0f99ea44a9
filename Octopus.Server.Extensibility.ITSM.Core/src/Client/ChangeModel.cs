/*
 * Lists the two change models a change request can follow, Normal and Standard.
 */
namespace Octopus.Server.Extensibility.ITSM.Core.Client;

public enum ChangeModel
{
    Normal,
    Standard
}
