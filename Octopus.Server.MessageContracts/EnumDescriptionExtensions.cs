using System;
using System.ComponentModel;
using System.Reflection;

namespace Octopus.Server.MessageContracts;

public static class EnumDescriptionExtensions
{
    /// <summary>The value's <see cref="DescriptionAttribute"/>, or its name where it has none.</summary>
    public static string GetEnumDescription(this Enum value)
        => value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
}
