// Stand-in for Octopus.TinyTypes (a library of the product's maker, not served): a value wrapped in
// its own type, equal to another of the same type holding an equal value.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Octopus.TinyTypes;

[TypeConverter(typeof(TinyTypeTypeConverter))]
public abstract class TinyType<T> : IEquatable<TinyType<T>>, IComparable<TinyType<T>>, IComparable
    where T : notnull
{
    protected TinyType(T value)
    {
        Value = value;
    }

    public T Value { get; }

    protected virtual IEqualityComparer<T> EqualityComparer => EqualityComparer<T>.Default;

    protected virtual IComparer<T> Comparer => Comparer<T>.Default;

    /// <summary>Makes a tiny type of the given class from its value, through its constructor (public or not).</summary>
    public static TTinyType Create<TTinyType>(T value) where TTinyType : TinyType<T>
        => (TTinyType)Create(typeof(TTinyType), value);

    public static object Create(Type tinyType, T value)
    {
        var constructor = tinyType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, [typeof(T)])
            ?? throw new InvalidOperationException($"{tinyType.Name} has no constructor taking a {typeof(T).Name}");
        return constructor.Invoke([value]);
    }

    public bool Equals(TinyType<T>? other)
        => other is not null && other.GetType() == GetType() && EqualityComparer.Equals(Value, other.Value);

    public override bool Equals(object? obj) => Equals(obj as TinyType<T>);

    public override int GetHashCode() => EqualityComparer.GetHashCode(Value);

    public int CompareTo(TinyType<T>? other) => other is null ? 1 : Comparer.Compare(Value, other.Value);

    public int CompareTo(object? obj) => CompareTo(obj as TinyType<T>);

    public override string ToString() => Value.ToString() ?? string.Empty;

    public static bool operator ==(TinyType<T>? left, TinyType<T>? right) => left is null ? right is null : left.Equals(right);

    public static bool operator !=(TinyType<T>? left, TinyType<T>? right) => !(left == right);
}
