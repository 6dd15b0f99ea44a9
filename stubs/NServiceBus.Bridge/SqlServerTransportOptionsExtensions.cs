// Stand-in for the SQL Server transport's option extension (that package is not served):
// keeps the caller's transaction on the options, for the transport to send or publish within it.
using Microsoft.Data.SqlClient;
using NServiceBus.Extensibility;

namespace NServiceBus
{
    public static class SqlServerTransportOptionsExtensions
    {
        public static void UseCustomSqlTransaction(this ExtendableOptions options, SqlTransaction transaction)
        {
            options.GetExtensions().Set(transaction);
        }
    }
}
