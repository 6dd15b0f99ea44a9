/*
 * Renders query parts in ServiceNow's encoded sysparm_query syntax for the shared query builder. A
 * single condition becomes field, operator and value run together, and an IN condition joins its
 * values with commas. Logical And and Or become ^ and ^OR. Booleans are lowercased, and any
 * operator without a mapping throws ArgumentOutOfRangeException.
 */
using System;
using System.Linq;
using Octopus.Server.Extensibility.ITSM.Core.Client;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client
{
    public class SysParmQueryComponentRenderer : IQueryComponentRenderer
    {
        public string RenderQuery(string field, QueryOperator queryOperator, object value)
        {
            // For example, short_description, Equals, Deploy gives short_description=Deploy, and
            // Like gives short_descriptionLIKEDeploy.
            return $"{field}{ResolveQueryOperator(queryOperator)}{ConvertValue(value)}";
        }

        public string RenderAggregateQuery(string field, AggregateQueryOperator aggregateQueryOperator, object[] values)
        {
            // For example, number, In, [CHG1, CHG2] gives numberINCHG1,CHG2; an empty array gives
            // numberIN.
            return $"{field}{ResolveAggregateQueryOperator(aggregateQueryOperator)}{string.Join(",", values.Select(ConvertValue))}";
        }

        public string RenderLogicalOperator(LogicalOperator logicalOperator)
        {
            return ResolveLogicalOperator(logicalOperator);
        }

        string ResolveQueryOperator(QueryOperator queryOperator)
        {
            switch (queryOperator)
            {
                case QueryOperator.Equals:
                    return "=";
                case QueryOperator.NotEquals:
                    return "!=";
                case QueryOperator.Like:
                    return "LIKE";
                case QueryOperator.NotLike:
                    return "NOTLIKE";

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        string ResolveAggregateQueryOperator(AggregateQueryOperator aggregateQueryOperator)
        {
            // In is the only aggregate operator handled; any other value throws.
            if (aggregateQueryOperator == AggregateQueryOperator.In)
            {
                return "IN";
            }

            throw new ArgumentOutOfRangeException();
        }

        string ResolveLogicalOperator(LogicalOperator logicalOperator)
        {
            switch (logicalOperator)
            {
                case LogicalOperator.And:
                    return "^";
                case LogicalOperator.Or:
                    return "^OR";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        string ConvertValue(object value)
        {
            // bool.ToString gives True or False, which is lowercased to true or false, for example
            // active=true.
            if(value is bool)
            {
                return value.ToString()?.ToLower();
            }

            return value.ToString();
        }
    }
}
