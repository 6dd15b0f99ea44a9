namespace Octopus.Server.MessageContracts;

/// <summary>What a retention period counts: days, or items.</summary>
public enum RetentionUnit
{
    Days,
    Items
}
