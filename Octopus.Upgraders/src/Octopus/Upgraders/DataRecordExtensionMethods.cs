/*
 * Reads a string column, returning null for a database NULL instead of calling GetString on it.
 */
using System.Data;

namespace Octopus.Upgraders
{
    public static class DataRecordExtensionMethods
    {
        public static string GetStringOrNull(this IDataRecord reader, int ordinal) => reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
    }
}
