/*
 * Wraps a string as a case-insensitive id type, which code outside this assembly builds through
 * the string extension method.
 */
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

public class MachineRequiringPackageId : CaseInsensitiveStringTinyType, IIdTinyType
{
    internal MachineRequiringPackageId(string value) : base(value) { }
}

public static class MachineRequiringPackageIdExtensionMethods
{
    /// <summary>
    /// Hands the string to the internal constructor, with no check of its own.
    /// </summary>
    public static MachineRequiringPackageId ToMachineRequiringPackageId(this string value)
        => new(value);
}
