using System;

namespace Octopus.Core.Model;

/// <summary>Marks a member that a project export leaves out.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class ExportSkippedAttribute : Attribute
{
}
