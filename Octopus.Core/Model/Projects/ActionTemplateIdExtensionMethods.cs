/*
 * An extension that wraps a non-nullable string in an ActionTemplateId.
 */
namespace Octopus.Core.Model.Projects;

public static class ActionTemplateIdExtensionMethods
{
    public static ActionTemplateId ToActionTemplateId(this string value) => new(value);
}
