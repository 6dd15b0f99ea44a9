/*
 * Extension helpers that filter an export set file by a search term in its JSON text, and parse
 * that text into a JObject.
 */
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.ExportSet
{
    internal static class IExportSetFileExtensionMethods
    {
        public static bool ContainsFilterTerm(this IExportSetFile file, string filterTerm)
        {
            if (string.IsNullOrEmpty(filterTerm))
            {
                return true;
            }

            // A null or empty term matches every file. Otherwise the raw JSON text, keys included,
            // is searched ordinally and ignoring case.
            return file.JsonString.Contains(filterTerm, System.StringComparison.OrdinalIgnoreCase);
        }

        public static JObject ParseJson(this IExportSetFile file)
        {
            return file.JsonString.ParseJson();
        }
    }
}
