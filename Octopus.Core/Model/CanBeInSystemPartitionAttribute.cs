using System;
using System.Reflection;

namespace Octopus.Core.Model;

/// <summary>Marks a document type that may belong to no space (the system partition).</summary>
[AttributeUsage(AttributeTargets.Class)]
public class CanBeInSystemPartitionAttribute : Attribute
{
    public static bool IsDefinedFor<TDocument>() => typeof(TDocument).GetCustomAttribute<CanBeInSystemPartitionAttribute>(true) != null;
}
