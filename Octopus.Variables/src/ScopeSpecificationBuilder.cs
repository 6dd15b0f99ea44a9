/*
 * Collects scope field and value pairs in a mutable dictionary and turns them into a
 * ScopeSpecification through Build. Each Set overload replaces any earlier value for the field and
 * returns the builder, so calls can be chained. The copy constructor starts the builder from an
 * existing specification.
 */
using System.Collections.Generic;

namespace Octopus.Variables;

public class ScopeSpecificationBuilder : Dictionary<ScopeField, ScopeValue>
{
    public ScopeSpecificationBuilder()
    {
    }

    public ScopeSpecificationBuilder(ScopeSpecification scope)
    {
        foreach (var pair in scope)
        {
            this[pair.Key] = pair.Value;
        }
    }

    /// <summary>
    /// On a new, empty dictionary, Add behaves the same as the indexer.
    /// </summary>
    public ScopeSpecificationBuilder(ScopeField field, ScopeValue value)
    {
        Add(field, value);
    }

    public ScopeSpecificationBuilder Set(ScopeField field, params string[] values)
    {
        this[field] = new ScopeValue(values);
        return this;
    }

    public ScopeSpecificationBuilder Set(ScopeField field, string value)
    {
        this[field] = new ScopeValue(value);
        return this;
    }

    public ScopeSpecificationBuilder Set(ScopeField field, ScopeValue value)
    {
        this[field] = value;
        return this;
    }

    /// <summary>
    /// A null value leaves any existing entry for the field in place rather than removing it.
    /// </summary>
    public ScopeSpecificationBuilder SetIfNotNull(ScopeField field, string? value)
    {
        return value != null ? Set(field, value) : this;
    }

    public ScopeSpecificationBuilder SetUser()
    {
        // Marks the User field with the string from bool.TrueString.
        Set(ScopeField.User, new ScopeValue(bool.TrueString));
        return this;
    }

    public ScopeSpecification Build()
    {
        return new(this);
    }
}
