/*
 * One decoded name and value pair, as EncodedQueryStringParser produces it.
 */
namespace Octopus.Server.Extensibility.Authentication.Web
{
    public class QueryStringParameter
    {
        public QueryStringParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }
}
