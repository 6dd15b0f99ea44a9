using System;

namespace Octopus.Server.MessageContracts.Base.HttpRoutes;

/// <summary>Marks the const string of a route class that holds its URL template.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class HttpRouteTemplateAttribute : Attribute
{
}
