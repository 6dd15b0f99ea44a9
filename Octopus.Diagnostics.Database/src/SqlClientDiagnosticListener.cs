/*
 * Turns SqlClient diagnostic events into client activities on the DataAccess ActivitySource, so
 * that each command, transaction commit and rollback becomes a span. A Before event starts an
 * activity, which becomes Activity.Current. The matching After or Error event later finds that
 * activity through Activity.Current, checks its source and operation name, and disposes it, so
 * events must arrive in Before-then-After/Error order on the same async flow. Error events set an
 * error status, attach the exception and, for a SqlException, the server error number. When an EF
 * activity already covers the work, SqlClient ids are copied onto it and the SqlClient activity is
 * either unrecorded or not started.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Diagnostics;
using Octopus.Diagnostics.OpenTelemetry;

namespace Octopus.Diagnostics.Database;

public sealed partial class SqlClientDiagnosticListener : IObserver<KeyValuePair<string, object?>>
{
    public const string DiagnosticListenerName = "SqlClientDiagnosticListener";

    /// <summary>
    /// These names are also markers: the After and Error handlers only dispose Activity.Current
    /// when its OperationName equals the one the Before handler started.
    /// </summary>
    public const string CommandOperationName = "SqlClient Command";
    public const string TransactionCommitOperationName = "SqlClient TransactionCommit";
    public const string TransactionRollbackOperationName = "SqlClient TransactionRollback";

    /// <summary>
    /// Dispatches on the event name, and any other name falls through the switch and is ignored.
    /// Payloads are type-matched before use, so an unexpected value only skips tagging instead of
    /// throwing.
    /// </summary>
    public void OnNext(KeyValuePair<string, object?> keyValuePair)
    {
        switch (keyValuePair.Key)
        {
            case "Microsoft.Data.SqlClient.WriteCommandBefore":
                {
                    // StartActivity returns null when nothing listens to the source or sampling
                    // drops it, hence the null-conditional checks below. When it is not null, the
                    // new activity is Activity.Current until it is disposed.
                    var activity = ActivitySources.DataAccess.StartActivity(CommandOperationName, ActivityKind.Client);
                    if (activity?.Parent is { Source: { Name: "Octopus.DataAccess" }, OperationName: "EF Command" })
                    {
                        //Don't record the SqlClient Command if there's a parent EF Command (we record the ids from the SqlClient Command against the parent EF command instead)
                        activity.ActivityTraceFlags &= ~ActivityTraceFlags.Recorded;
                        // Clearing the Recorded flag keeps the activity alive, so
                        // WriteCommandAfter can still find and dispose it, while the ids go to the
                        // parent EF Command span.
                        if (keyValuePair.Value is SqlClientCommandBefore sqlClientCommandBefore)
                        {
                            var connectionId = sqlClientCommandBefore.ConnectionId;
                            var transactionId = sqlClientCommandBefore.TransactionId;
                            activity.Parent.AddTag("db.connection.sqlclient_id", connectionId);
                            activity.Parent.AddTag("db.transaction.sqlclient_id", transactionId);
                        }
                    }

                    // Tags are added only for fully sampled activities, and only when the payload
                    // is the expected before-command type.
                    if (activity is { IsAllDataRequested: true } && keyValuePair.Value is SqlClientCommandBefore before)
                    {
                        // Mirror OpenTelemetry.Instrumentation.SqlClient semantics.
                        // https://opentelemetry.io/docs/specs/semconv/database/database-spans/
                        if (before.Command.CommandType == CommandType.StoredProcedure)
                        {
                            // For example, CommandText dbo.GetUsers with CommandType
                            // StoredProcedure gives the name Stored Procedure: dbo.GetUsers. Other
                            // command types are classified by the regexes below.
                            activity.DisplayName = "Stored Procedure: " + before.Command.CommandText;
                        }
                        else if (SetTransactionIsolationRegex().IsMatch(before.Command.CommandText))
                        {
                            // The whole text must be that one statement. SET TRANSACTION ISOLATION
                            // LEVEL READ COMMITTED; matches, but appending SELECT 1 after the
                            // semicolon fails the end anchor and falls through to SQL.
                            activity.DisplayName = "Set Transaction Isolation Level";
                        }
                        else if (NServiceBusQueuePeekRegex().IsMatch(before.Command.CommandText))
                        {
                            activity.DisplayName = "NServiceBus Queue Peek";
                            //Supress recording of the activity so we don't create a bunch of noise in the logs and protect the DB and our ingester from the volume.
                            activity.ActivityTraceFlags &= ~ActivityTraceFlags.Recorded;
                        }
                        else
                        {
                            // Every other statement shares one generic name, and its full text is
                            // still kept in the db.statement tag.
                            activity.DisplayName = "SQL";
                        }
                        // Preserve the old SQL Client activity tags (for now, at least, to reduce changes)
                        activity.AddTag("db.name", before.Command.Connection.Database);
                        activity.AddTag("db.statement", before.Command.CommandText);
                        activity.AddTag("db.statement_type", before.Command.CommandType);
                        activity.AddTag("db.spid", before.Command.Connection.ServerProcessId);
                        activity.AddTag("db.connection.sqlclient_id", before.ConnectionId);
                        activity.AddTag("db.transaction.sqlclient_id", before.TransactionId);
                        // peer.service holds the connection's DataSource, the server the command
                        // was sent to.
                        activity.AddTag("peer.service", before.Command.Connection.DataSource);
                    }

                    break;
                }
            case "Microsoft.Data.SqlClient.WriteCommandAfter":
                {
                    // This relies on the activity started by WriteCommandBefore still being
                    // Activity.Current. The source and name check stops it from disposing an
                    // unrelated ambient activity, such as an EF span, when no SqlClient activity
                    // was started.
                    var activity = System.Diagnostics.Activity.Current;
                    if (activity?.Source == ActivitySources.DataAccess &&
                        activity.OperationName == CommandOperationName)
                    {
                        // Disposing stops the activity, fixes its duration and restores its parent
                        // as Activity.Current.
                        activity.Dispose();
                    }

                    break;
                }
            case "Microsoft.Data.SqlClient.WriteCommandError":
                {
                    var activity = System.Diagnostics.Activity.Current;
                    if (activity?.Source == ActivitySources.DataAccess &&
                        activity.OperationName == CommandOperationName)
                    {
                        try
                        {
                            // A break here leaves the switch, but the finally block still runs, so
                            // unsampled activities and unexpected payloads are closed without
                            // error data.
                            if (activity is not { IsAllDataRequested: true } || keyValuePair.Value is not SqlClientCommandError sqlClientCommandError)
                            {
                                break;
                            }

                            //See OpenTelemetry.Instrumentation.SqlClient for the list: we preserve the old tags to reduce the number of changes we make
                            activity.SetStatus(ActivityStatusCode.Error, sqlClientCommandError.Exception.Message);
                            // Besides the error status, the exception is recorded as an event on
                            // the span.
                            activity.AddException(sqlClientCommandError.Exception);
                            if (sqlClientCommandError.Exception is SqlException { Number: not 0 } sqlException)
                            {
                                //OTel conventions: (only if an error happened, 0 if no response was received)
                                activity.AddTag("db.response.status_code", sqlException.Number);
                            }
                        }
                        finally
                        {
                            activity.Dispose();
                        }
                    }

                    break;
                }
            // Only one span covers a commit. If an EF commit activity is current, the SqlClient
            // transaction id is added to it and nothing is started, so the commit After and Error
            // handlers see an EF operation name and leave it alone.
            case "Microsoft.Data.SqlClient.WriteTransactionCommitBefore":
                {
                    //I don't think we should have both an EF and a SqlClient transaction, but in the event that we do, don't create a nested activity, add tags to the existing one instead
                    if (Activity.Current?.Source == ActivitySources.DataAccess
                        && Activity.Current.OperationName == "EF TransactionCommit")
                    {
                        // The TransactionId is { } pattern skips the tag when the id is null.
                        if (Activity.Current.IsAllDataRequested
                            && keyValuePair.Value is SqlClientTransactionCommitBefore sqlClientTransactionCommitBefore
                            && sqlClientTransactionCommitBefore.TransactionId is { } sqlTransactionId)
                        {
                            Activity.Current.AddTag("db.transaction.sqlclient_id", sqlTransactionId);
                        }
                    }
                    else
                    {
                        // The started activity stays current until WriteTransactionCommitAfter or
                        // WriteTransactionCommitError disposes it.
                        var activity = ActivitySources.DataAccess.StartActivity(
                            TransactionCommitOperationName,
                            ActivityKind.Client
                        );

                        if (activity is { IsAllDataRequested: true } &&
                            keyValuePair.Value is SqlClientTransactionCommitBefore before)
                        {
                            activity.AddTag("db.spid", before.Connection.ServerProcessId);
                            activity.AddTag("db.transaction.sqlclient_id", before.TransactionId);
                            activity.AddTag("db.transaction.isolation_level", before.IsolationLevel);
                        }
                    }
                    break;
                }
            case "Microsoft.Data.SqlClient.WriteTransactionCommitAfter":
                {
                    var activity = System.Diagnostics.Activity.Current;
                    if (activity?.Source == ActivitySources.DataAccess &&
                        activity.OperationName == TransactionCommitOperationName)
                    {
                        activity.Dispose();
                    }

                    break;
                }
            case "Microsoft.Data.SqlClient.WriteTransactionCommitError":
                {
                    var activity = System.Diagnostics.Activity.Current;
                    if (activity?.Source == ActivitySources.DataAccess &&
                        activity.OperationName == TransactionCommitOperationName)
                    {
                        try
                        {
                            // This has the same shape as the command error path: break still
                            // reaches finally, and the status code tag is set only for a
                            // SqlException whose Number is not 0.
                            if (activity is not { IsAllDataRequested: true } || keyValuePair.Value is not SqlClientTransactionCommitError sqlClientTransactionCommitError)
                            {
                                break;
                            }

                            activity.SetStatus(ActivityStatusCode.Error, sqlClientTransactionCommitError.Exception.Message);
                            activity.AddException(sqlClientTransactionCommitError.Exception);
                            if (sqlClientTransactionCommitError.Exception is SqlException { Number: not 0 } sqlException)
                            {
                                activity.AddTag("db.response.status_code", sqlException.Number);
                            }
                        }
                        finally
                        {
                            activity.Dispose();
                        }
                    }

                    break;
                }
            // Rollback follows the commit path step by step, keyed on EF TransactionRollback and
            // TransactionRollbackOperationName instead.
            case "Microsoft.Data.SqlClient.WriteTransactionRollbackBefore":
                {
                    if (System.Diagnostics.Activity.Current?.Source == ActivitySources.DataAccess
                        && Activity.Current.OperationName == "EF TransactionRollback")
                    {
                        //I don't think we should have both an EF and a SqlClient transaction, but in the event that we do, don't create a nested activity, add tags to the existing one instead
                        if (Activity.Current.IsAllDataRequested &&
                            keyValuePair.Value is SqlClientTransactionRollbackBefore sqlClientTransactionRollbackBefore
                            && sqlClientTransactionRollbackBefore.TransactionId is { } sqlTransactionId)
                        {
                            Activity.Current.AddTag("db.transaction.sqlclient_id", sqlTransactionId);
                        }
                    }
                    else
                    {
                        // Closed later by WriteTransactionRollbackAfter or
                        // WriteTransactionRollbackError, which match on this operation name.
                        var activity = ActivitySources.DataAccess.StartActivity(
                            TransactionRollbackOperationName,
                            ActivityKind.Client
                        );

                        if (activity is { IsAllDataRequested: true } &&
                            keyValuePair.Value is SqlClientTransactionRollbackBefore before)
                        {
                            activity.AddTag("db.spid", before.Connection.ServerProcessId);
                            activity.AddTag("db.transaction.sqlclient_id", before.TransactionId);
                            activity.AddTag("db.transaction.isolation_level", before.IsolationLevel);
                        }
                    }
                    break;
                }
            case "Microsoft.Data.SqlClient.WriteTransactionRollbackAfter":
                {
                    var activity = System.Diagnostics.Activity.Current;
                    if (activity?.Source == ActivitySources.DataAccess &&
                        activity.OperationName == TransactionRollbackOperationName)
                    {
                        activity.Dispose();
                    }

                    break;
                }
            case "Microsoft.Data.SqlClient.WriteTransactionRollbackError":
                {
                    var activity = System.Diagnostics.Activity.Current;
                    if (activity?.Source == ActivitySources.DataAccess &&
                        activity.OperationName == TransactionRollbackOperationName)
                    {
                        try
                        {
                            // As in the other error paths, break still runs the finally block and
                            // disposes the activity.
                            if (activity is not { IsAllDataRequested: true } || keyValuePair.Value is not SqlClientTransactionRollbackError sqlClientTransactionRollbackError)
                            {
                                break;
                            }

                            activity.SetStatus(ActivityStatusCode.Error, sqlClientTransactionRollbackError.Exception.Message);
                            activity.AddException(sqlClientTransactionRollbackError.Exception);
                            if (sqlClientTransactionRollbackError.Exception is SqlException { Number: not 0 } sqlException)
                            {
                                activity.AddTag("db.response.status_code", sqlException.Number);
                            }
                        }
                        finally
                        {
                            activity.Dispose();
                        }
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// IgnoreCase lets lower-case statements match as well. The level part allows only letters and
    /// whitespace, followed by an optional semicolon and trailing whitespace.
    /// </summary>
    [GeneratedRegex("^SET TRANSACTION ISOLATION LEVEL [A-Z\\s]+;?\\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled)]
    private static partial Regex SetTransactionIsolationRegex();

    /// <summary>
    /// This pattern is anchored at both ends and is case-sensitive. Only text that starts with a
    /// newline and is exactly this SELECT over a table in the NSB schema with the READPAST,
    /// READCOMMITTEDLOCK hints counts as a queue peek; any extra clause makes it plain SQL.
    /// </summary>
    [GeneratedRegex(@"^\nSELECT isnull\(cast\(max\(\[RowVersion\]\) - min\(\[RowVersion\]\) \+ 1 AS int\), 0\) Id FROM \[.+?\]\.\[NSB\]\.\[.+\] WITH \(READPAST, READCOMMITTEDLOCK\)$", RegexOptions.Compiled)]
    private static partial Regex NServiceBusQueuePeekRegex();

    /// <summary>
    /// Completion and errors of the event stream need no handling, because activities are closed
    /// only by the After and Error events above.
    /// </summary>
    public void OnCompleted()
    {
    }

    public void OnError(Exception error)
    {
    }
}
