namespace Octopus.Server.MessageContracts;

/// <summary>How much to keep: a quantity of a unit (days or items).</summary>
public class RetentionPeriod
{
    public RetentionPeriod(int quantityToKeep, RetentionUnit unit)
    {
        QuantityToKeep = quantityToKeep;
        Unit = unit;
    }

    public int QuantityToKeep { get; }
    public RetentionUnit Unit { get; }
}
