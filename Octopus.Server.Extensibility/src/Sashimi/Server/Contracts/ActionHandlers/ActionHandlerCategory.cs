/*
 * Defines step picker categories, three of them predefined with display orders 0, 10 and 100.
 */
namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;

/// <summary>A group of steps in the step picker, ordered by <see cref="DisplayOrder"/>.</summary>
public class ActionHandlerCategory
{
    /// <summary>
    /// A new category with order 50 would sort after Featured (10) and before Script (100).
    /// Equality is by reference, so a new instance with the same id does not equal these.
    /// </summary>
    public static readonly ActionHandlerCategory BuiltInStep = new("BuiltInStep", "Built-in Steps", 0);
    public static readonly ActionHandlerCategory Featured = new("Featured", "Featured", 10);
    public static readonly ActionHandlerCategory Script = new("Script", "Script", 100);

    public ActionHandlerCategory(string id, string name, int displayOrder)
    {
        Id = id;
        Name = name;
        DisplayOrder = displayOrder;
    }

    public string Id { get; }
    public string Name { get; }
    public int DisplayOrder { get; }
}
