/*
 * Copies a string-to-string dictionary into a new Dictionary, so later edits to either one leave
 * the other unchanged.
 */
namespace Octopus.Server.Extensibility.HostServices.Model
{
    class StringStringDictionaryDeepCloner : Octopus.Data.Model.Cloning.IDeepCloner<System.Collections.Generic.IDictionary<string, string>>
    {

        public static System.Collections.Generic.IDictionary<string, string> DeepClone(System.Collections.Generic.IDictionary<string, string> input)
        {
            // Strings are immutable, so copying the key-value pairs is enough for a deep clone; a
            // null input makes the Dictionary constructor throw.
            return new System.Collections.Generic.Dictionary<string, string>(input);
        }
    }
}
