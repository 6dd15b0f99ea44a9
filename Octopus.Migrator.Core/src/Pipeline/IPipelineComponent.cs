namespace Octopus.Migrator.Core.Pipeline
{
    /// <summary>
    /// A stage at either end of a pipeline: a producer that fills its buffer or a consumer that
    /// drains it.
    /// </summary>
    public interface IPipelineComponent
    {
    }
}
