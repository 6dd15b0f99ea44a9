/*
 * Turns Entity Framework Core diagnostic events into client activities on the data access activity
 * source, so that transaction steps and commands appear as spans. OnNext passes each event name
 * and payload to HandleEvent. For a starting event, HandleEvent opens an activity and tags it with
 * context, connection, server process and transaction details. For the matching finished, error or
 * canceled event, it finds that activity again through Activity.Current and disposes it. This
 * pairing depends on the start and end events of one operation running on the same async flow with
 * no other activity made current in between, because the end handlers check only the current
 * activity's source and operation name.
 */
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;
using Octopus.Diagnostics.OpenTelemetry;

namespace Octopus.Diagnostics.Database;

/// <summary>
/// Holds no state of its own, so all correlation between events goes through Activity.Current.
/// </summary>
public sealed class EntityFrameworkCoreDiagnosticListener : IObserver<KeyValuePair<string, object>>
{
    /// <summary>
    /// Name of the diagnostic listener that EF Core publishes its events on.
    /// </summary>
    public const string DiagnosticListenerName = "Microsoft.EntityFrameworkCore";
    /// <summary>
    /// These operation names are also match keys: each end handler compares
    /// Activity.Current.OperationName with them to find the activity its start handler opened.
    /// </summary>
    public const string TransactionStartOperationName = "EF TransactionStart";
    public const string TransactionCommitOperationName = "EF TransactionCommit";
    public const string TransactionRollbackOperationName = "EF TransactionRollback";
    public const string TransactionDisposedOperationName = "EF TransactionDisposed";
    /// <summary>
    /// Used as the command activity's operation name and in the patterns that close it; the display
    /// name is set separately, so matching never depends on it.
    /// </summary>
    public const string CommandOperationName = "EF Command";

    private static void HandleEvent(string key, object value)
    {
        // Inside HandleEvent these local functions take precedence over the static members of the
        // same names, so the calls below use them.
        void AddConnectionIdTag(Activity activity, Guid connectionId) =>
            activity.AddTag("db.connection.ef_id", connectionId);

        void TryAddTransactionIdTag(Activity activity, Guid? transactionId)
        {
            // A null id adds no tag at all rather than a null-valued one.
            if (transactionId is not null)
                activity.AddTag("db.transaction.ef_id", transactionId);
        }

        void AddTransactionIsolationLevelTag(Activity activity, IsolationLevel isolationLevel) =>
            activity.AddTag("db.transaction.isolation_level", isolationLevel);

        // StartActivity returns null when nothing listens to the source. A non-null activity
        // without IsAllDataRequested stays open but untagged, so the TransactionStarted handler
        // can still find and close it.
        if (key == RelationalEventId.TransactionStarting.Name)
        {
            var activity = ActivitySources.DataAccess.StartActivity(TransactionStartOperationName, ActivityKind.Client);
            if (activity is not { IsAllDataRequested: true })
                return;

            var startingEventData = (TransactionStartingEventData)value;
            AddDbContextTags(activity, startingEventData.Context);
            AddConnectionIdTag(activity, startingEventData.ConnectionId);
            // The connection is read from the context, so a payload without a context gets no
            // server process id tag.
            AddDbConnectionTags(activity, startingEventData.Context?.Database.GetDbConnection());
            return;
        }

        if (key == RelationalEventId.TransactionStarted.Name)
        {
            var currentActivity = Activity.Current;
            // If any other activity is current, no start activity was opened here (for example,
            // there was no listener), so nothing is stopped.
            if (currentActivity?.Source != ActivitySources.DataAccess || currentActivity.OperationName != TransactionStartOperationName)
                return;

            try
            {
                if (currentActivity.IsAllDataRequested)
                {
                    // This payload is read as TransactionEndEventData, which carries both the
                    // transaction id and the transaction itself.
                    var startedEventData = (TransactionEndEventData)value;
                    TryAddTransactionIdTag(currentActivity, startedEventData.TransactionId);
                    AddTransactionIsolationLevelTag(currentActivity, startedEventData.Transaction.IsolationLevel);
                }
            }
            finally
            {
                // Disposing in finally stops the activity and restores its parent as current even
                // if tagging throws; the start span therefore covers only the begin call.
                currentActivity.Dispose();
            }

            return;
        }

        if (key == RelationalEventId.TransactionCommitting.Name)
        {
            var activity = ActivitySources.DataAccess.StartActivity(TransactionCommitOperationName, ActivityKind.Client);
            if (activity is not { IsAllDataRequested: true })
                return;

            var committingEventData = (TransactionEventData)value;
            AddDbContextTags(activity, committingEventData.Context);
            AddConnectionIdTag(activity, committingEventData.ConnectionId);
            AddDbConnectionTags(activity, committingEventData.Context?.Database.GetDbConnection());
            TryAddTransactionIdTag(activity, committingEventData.TransactionId);
            // The isolation level is read from the live transaction carried in the payload.
            AddTransactionIsolationLevelTag(activity, committingEventData.Transaction.IsolationLevel);
            return;
        }

        if (key == RelationalEventId.TransactionCommitted.Name)
        {
            var currentActivity = Activity.Current;
            if (currentActivity?.Source != ActivitySources.DataAccess || currentActivity.OperationName != TransactionCommitOperationName)
                return;

            // A successful commit adds no further tags and only stops the span.
            currentActivity.Dispose();
            return;
        }

        if (key == RelationalEventId.TransactionRollingBack.Name)
        {
            var activity = ActivitySources.DataAccess.StartActivity(TransactionRollbackOperationName, ActivityKind.Client);
            if (activity is not { IsAllDataRequested: true })
                return;

            var rollingBackEventData = (TransactionEventData)value;
            AddDbContextTags(activity, rollingBackEventData.Context);
            AddConnectionIdTag(activity, rollingBackEventData.ConnectionId);
            AddDbConnectionTags(activity, rollingBackEventData.Context?.Database.GetDbConnection());
            TryAddTransactionIdTag(activity, rollingBackEventData.TransactionId);
            AddTransactionIsolationLevelTag(activity, rollingBackEventData.Transaction.IsolationLevel);
            return;
        }

        if (key == RelationalEventId.TransactionRolledBack.Name)
        {
            var currentActivity = Activity.Current;
            if (currentActivity?.Source != ActivitySources.DataAccess || currentActivity.OperationName != TransactionRollbackOperationName)
                return;

            currentActivity.Dispose();
            return;
        }

        // An error ends whichever of the three transaction activities is current. For example, a
        // failed commit leaves the commit activity current, so that activity is marked Error and
        // stopped.
        if (key == RelationalEventId.TransactionError.Name)
        {
            var currentActivity = Activity.Current;
            if (currentActivity?.Source != ActivitySources.DataAccess ||
                currentActivity.OperationName is not (TransactionStartOperationName or TransactionCommitOperationName or TransactionRollbackOperationName))
                return;

            try
            {
                if (currentActivity.IsAllDataRequested)
                {
                    var errorEventData = (TransactionErrorEventData)value;
                    // The status description takes the message, while AddException records the
                    // exception itself as an event on the span.
                    currentActivity.SetStatus(ActivityStatusCode.Error, errorEventData.Exception.Message);
                    currentActivity.AddException(errorEventData.Exception);
                }
            }
            finally
            {
                currentActivity.Dispose();
            }

            return;
        }

        if (key == RelationalEventId.TransactionDisposed.Name)
        {
            // Disposal has no matching end event, so this activity is started and stopped at once
            // and marks a moment rather than a span.
            var activity = ActivitySources.DataAccess.StartActivity(TransactionDisposedOperationName, ActivityKind.Client);
            if (activity is { IsAllDataRequested: true })
            {
                var disposedEventData = (TransactionEventData)value;
                AddDbContextTags(activity, disposedEventData.Context);
                AddConnectionIdTag(activity, disposedEventData.ConnectionId);
                TryAddTransactionIdTag(activity, disposedEventData.TransactionId);
            }

            // The null-conditional call covers the case where no listener made an activity; a
            // propagation-only activity is still stopped here.
            activity?.Dispose();
            return;
        }

        if (key == RelationalEventId.CommandExecuted.Name)
        {
            var currentActivity = Activity.Current;
            switch (currentActivity)
            {
                // If the SqlClient command activity is still current and its parent is the EF
                // command, only the parent is disposed here.
                case
                {
                    OperationName: "SqlClient Command",
                    Source
                        :
                        {
                            Name: "Octopus.DataAccess"
                        }
                    , Parent:
                    {
                        OperationName: CommandOperationName,
                        Source:
                        {
                            Name: "Octopus.DataAccess"
                        }
                    }
                }:
                    currentActivity.Parent.Dispose();
                    return;

                // Otherwise, the EF command activity may itself be current, for example when no
                // SqlClient activity was created under it.
                case
                {
                    OperationName: CommandOperationName,
                    Source:
                    {
                        Name: "Octopus.DataAccess"
                    }
                }:
                    currentActivity.Dispose();
                    return;
            }

            // Any other current activity is left alone.
            return;
        }

        if (key == RelationalEventId.CommandCreating.Name)
        {
            // Opened when the command is created, so its span covers initialization, execution and
            // any SqlClient child made beneath it.
            var activity = ActivitySources.DataAccess.StartActivity(CommandOperationName, ActivityKind.Client);
            if (activity is not { IsAllDataRequested: true })
                return;

            var commandCreatingEventData = (CommandCorrelatedEventData)value;
            // DisplayName changes only what is shown; OperationName stays CommandOperationName so
            // that later handlers can match it.
            activity.DisplayName = "EF SQL";
            AddDbContextTags(activity, commandCreatingEventData.Context);
            AddConnectionIdTag(activity, commandCreatingEventData.ConnectionId);
            AddDbConnectionTags(activity, commandCreatingEventData.Context?.Database.GetDbConnection());
            // Read through the context's current transaction; the tag is skipped when there is no
            // context or no open transaction.
            TryAddTransactionIdTag(activity, commandCreatingEventData.Context?.Database.CurrentTransaction?.TransactionId);
            return;
        }

        if (key == RelationalEventId.CommandInitialized.Name)
        {
            var currentActivity = Activity.Current;
            if (currentActivity?.Source != ActivitySources.DataAccess ||
                currentActivity.OperationName != CommandOperationName)
                return;

            // This handler only adds tags, so an activity without full data is left open for the
            // executed, canceled or error handler to close.
            if (currentActivity is not { IsAllDataRequested: true })
                return;

            var commandInitializedEventData = (CommandEndEventData)value;
            // Only the command text and command type are recorded, not parameter values.
            currentActivity.AddTag("db.statement", commandInitializedEventData.Command.CommandText);
            currentActivity.AddTag("db.statement_type", commandInitializedEventData.Command.CommandType);
            return;
        }

        if (key == RelationalEventId.CommandCanceled.Name)
        {
            // Cancellation closes the activity using the same two shapes as CommandExecuted, but
            // does not set an error status.
            switch (Activity.Current)
            {
                case
                {
                    OperationName: "SqlClient Command",
                    Source:
                    {
                        Name: "Octopus.DataAccess"
                    }
                    , Parent:
                    {
                        OperationName: CommandOperationName,
                        Source:
                        {
                            Name: "Octopus.DataAccess"
                        }
                    }
                } currentActivity:
                    currentActivity.Parent.Dispose();
                    return;

                case
                {
                    OperationName: CommandOperationName,
                    Source:
                    {
                        Name: "Octopus.DataAccess"
                    }
                } currentActivity:
                    currentActivity.Dispose();
                    return;
            }

            return;
        }

        if (key == RelationalEventId.CommandError.Name)
        {
            switch (Activity.Current)
            {
                case
                {
                    OperationName: "SqlClient Command",
                    Source:
                    {
                        Name: "Octopus.DataAccess"
                    }
                    , Parent:
                    {
                        OperationName: CommandOperationName,
                        Source:
                        {
                            Name: "Octopus.DataAccess"
                        }
                    } parentActivity
                }:
                    // The 'EF Command' parent activity is part of our DataAccess tracing, so we should set data and record the exception
                    try
                    {
                        // Returning inside the try block still runs finally, so the parent is
                        // stopped even when it is not recording.
                        if (parentActivity is not { IsAllDataRequested: true })
                            return;

                        var commandErrorEventData = (CommandErrorEventData)value;
                        parentActivity.SetStatus(ActivityStatusCode.Error, commandErrorEventData.Exception.Message);
                        parentActivity.AddException(commandErrorEventData.Exception);
                    }
                    finally
                    {
                        parentActivity.Dispose();
                    }

                    return;

                // This case applies when the EF command is itself current; it gets the same error
                // status, exception event and disposal.
                case
                {
                    OperationName: CommandOperationName,
                    Source:
                    {
                        Name: "Octopus.DataAccess"
                    }
                } currentActivity:
                    try
                    {
                        if (currentActivity is not { IsAllDataRequested: true })
                            return;

                        var commandErrorEventData = (CommandErrorEventData)value;
                        currentActivity.SetStatus(ActivityStatusCode.Error, commandErrorEventData.Exception.Message);
                        currentActivity.AddException(commandErrorEventData.Exception);
                    }
                    finally
                    {
                        currentActivity.Dispose();
                    }

                    return;
            }
        }
    }

    // https://github.com/dotnet/efcore/blob/86481b7fc6410ab69d46e7ac42ebfdc34333a5ce/src/EFCore/Diagnostics/EventData.cs
    public void OnNext(KeyValuePair<string, object> keyValuePair)
    {
       
        // Events with any key reach HandleEvent; keys it does not recognize fall through every
        // branch with no effect.
        HandleEvent(keyValuePair.Key, keyValuePair.Value);
    }
    

    /// <summary>
    /// Completion and errors from the listener are ignored, and activities left open are not closed
    /// here.
    /// </summary>
    public void OnCompleted()
    {
    }

    public void OnError(Exception error)
    {
    }


    internal static void AddDbContextTags(Activity activity, DbContext? dbContext)
    {
        // A null context gives null values for both tags; the id is the context instance's
        // ContextId.
        activity.AddTag("ef.db_context.type_name", dbContext?.GetType().Name);
        activity.AddTag("ef.db_context.id", dbContext?.ContextId);
    }

    internal static void AddConnectionIdTag(Activity activity, Guid connectionId)
    {
        activity.AddTag("db.connection.ef_id", connectionId);
    }

    internal static void AddTransactionIdTag(Activity activity, Guid? transactionId)
    {
        if (transactionId is not null) activity.AddTag("db.transaction.ef_id", transactionId);
    }

    internal static void AddTransactionIsolationLevelTag(Activity activity, IsolationLevel isolationLevel)
    {
        activity.AddTag("db.transaction.isolation_level", isolationLevel);
    }

    internal static void AddDbConnectionTags(Activity activity, DbConnection? dbConnection)
    {
        // Only SQL Server connections add the server process id tag; other providers add nothing.
        if (dbConnection is SqlConnection sqlConnection) activity.AddTag("db.spid", sqlConnection.ServerProcessId);
    }
}
