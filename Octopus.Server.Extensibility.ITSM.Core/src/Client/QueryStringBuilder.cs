/*
 * Composes a query string from rendered pieces. A caller chains WithQuery, WithAggregateQuery, And
 * and Or, and each call appends one rendered component in call order. Build joins the components
 * with the separator. The renderer decides the syntax of each piece, and the builder only orders
 * and joins them.
 */
using System.Collections.Generic;

namespace Octopus.Server.Extensibility.ITSM.Core.Client;

public enum QueryOperator
{
    Equals,
    NotEquals,
    Like,
    NotLike
}

public enum AggregateQueryOperator
{
    In
}

public enum LogicalOperator
{
    And,
    Or
}

public interface IQueryComponentRenderer
{
    string RenderQuery(string field, QueryOperator queryOperator, object value);
    string RenderAggregateQuery(string field, AggregateQueryOperator queryOperator, object[] value);
    string RenderLogicalOperator(LogicalOperator logicalOperator);
}

public class QueryStringBuilder
{
    private readonly string separator;
    private readonly IQueryComponentRenderer componentRenderer;
    /// <summary>
    /// Holds one entry per builder call. Logical operators are entries too, so the builder inserts
    /// none between queries by itself.
    /// </summary>
    private readonly List<string> formattedQueryComponents = [];

    public QueryStringBuilder(string separator, IQueryComponentRenderer componentRenderer)
    {
        this.separator = separator;
        this.componentRenderer = componentRenderer;
    }

    public QueryStringBuilder WithQuery(string field, QueryOperator queryOperator, object value)
    {
        formattedQueryComponents.Add(componentRenderer.RenderQuery(field, queryOperator, value));
        return this;
    }

    /// <summary>
    /// The values are passed as one array, so an "In" query over three values yields a single
    /// component.
    /// </summary>
    public QueryStringBuilder WithAggregateQuery(string field, AggregateQueryOperator aggregateQueryOperator, params object[] values)
    {
        formattedQueryComponents.Add(componentRenderer.RenderAggregateQuery(field, aggregateQueryOperator, values));
        return this;
    }

    public QueryStringBuilder WithLogicalOperator(LogicalOperator operand)
    {
        formattedQueryComponents.Add(componentRenderer.RenderLogicalOperator(operand));
        return this;
    }

    public QueryStringBuilder And()
    {
        WithLogicalOperator(LogicalOperator.And);
        return this;
    }

    public QueryStringBuilder Or()
    {
        WithLogicalOperator(LogicalOperator.Or);
        return this;
    }

    public string Build()
    {
        // An empty builder gives an empty string. Three components a, b and c with separator "^"
        // give "a^b^c".
        return string.Join(separator, formattedQueryComponents);
    }
}
