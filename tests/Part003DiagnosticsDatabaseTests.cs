/*
 * Checks that a started server records Entity Framework work as activities on the
 * "Octopus.DataAccess" source. A listener collects stopped activities while an in-memory SQLite
 * context runs one raw SELECT in a committed transaction and another in a rolled-back one. The
 * test then looks among those spans for the command and the transaction start, commit and
 * rollback.
 */
using System.Diagnostics;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Octopus.Diagnostics.Database;

namespace Octopus.Tests;

[Collection(ServerCollection.Name)]
public class Part003DiagnosticsDatabaseTests(ServerFactory server)
{
    [Fact]
    public void StartSubscribesTheEntityFrameworkListenerWhichRecordsTransactionAndCommandSpans()
    {
        // Creating a client starts the test server; per the test's name, the diagnostic listener
        // is subscribed at start.
        server.CreateClient();
        var stopped = new List<Activity>();
        using var listener = new ActivityListener
        {
            ShouldListenTo = source => source.Name == "Octopus.DataAccess",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllDataAndRecorded,
            ActivityStopped = activity => { lock (stopped) stopped.Add(activity); }
        };
        // The listener is added before any database work, so each activity is sampled with all
        // data. The lock guards the list because stops may arrive on other threads.
        ActivitySource.AddActivityListener(listener);

        // An in-memory SQLite database lasts only while its connection is open, so one connection
        // is opened and handed to the context.
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        using (var context = new DbContext(new DbContextOptionsBuilder().UseSqlite(connection).Options))
        {
            using (var transaction = context.Database.BeginTransaction())
            {
                context.Database.ExecuteSqlRaw("SELECT 'part003-commit'");
                transaction.Commit();
            }
            using (var transaction = context.Database.BeginTransaction())
            {
                context.Database.ExecuteSqlRaw("SELECT 'part003-rollback'");
                transaction.Rollback();
            }
        }

        Activity[] spans;
        // Only activities tagged with an EF connection id are kept.
        lock (stopped) spans = stopped.Where(a => a.GetTagItem("db.connection.ef_id") != null).ToArray();
        // The "part003-commit" text picks out the command run inside the committed transaction,
        // and that command must carry the transaction id tag.
        var command = Assert.Single(spans, a => a.OperationName == EntityFrameworkCoreDiagnosticListener.CommandOperationName && (a.GetTagItem("db.statement") as string)?.Contains("part003-commit") == true);
        Assert.NotNull(command.GetTagItem("db.transaction.ef_id"));
        Assert.Contains(spans, a => a.OperationName == EntityFrameworkCoreDiagnosticListener.TransactionStartOperationName && a.GetTagItem("db.transaction.isolation_level") != null);
        Assert.Contains(spans, a => a.OperationName == EntityFrameworkCoreDiagnosticListener.TransactionCommitOperationName);
        Assert.Contains(spans, a => a.OperationName == EntityFrameworkCoreDiagnosticListener.TransactionRollbackOperationName);
    }
}
