// Stand-in for Octopus.TinyTypes (not served): makes a tiny type from the text of its value, as a
// dictionary keyed by a tiny type is read from JSON (written with the value's text as its key).
using System;
using System.ComponentModel;
using System.Globalization;

namespace Octopus.TinyTypes;

public class TinyTypeTypeConverter(Type tinyType) : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
        => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

    /// <summary>Reading only: a serializer that finds both ways would write every tiny type as text, its converter aside.</summary>
    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType) => false;

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
    {
        if (value is not string text)
            return base.ConvertFrom(context, culture, value);
        var type = tinyType;
        while (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(TinyType<>))
            type = type.BaseType!;
        var valueType = type.GetGenericArguments()[0];
        return type.GetMethod(nameof(TinyType<string>.Create), [typeof(Type), valueType])!
            .Invoke(null, [tinyType, TypeDescriptor.GetConverter(valueType).ConvertFromInvariantString(text)]);
    }
}
