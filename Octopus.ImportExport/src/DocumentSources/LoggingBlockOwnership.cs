/*
 * Default is an alias of HasOwnBlock, not a third value.
 */
namespace Octopus.ImportExport.DocumentSources
{
    enum LoggingBlockOwnership
    {
        HasOwnBlock,
        UsesParentBlock,
        Default = HasOwnBlock
    }
}
