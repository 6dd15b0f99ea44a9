/*
 * Interface for running SQL text against a database with optional named parameters, returning
 * affected-row counts, scalars, reader callbacks or streamed rows.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Data;

namespace Octopus.Core.Initialization;

public interface IDbCommandExecutor
{
    int ExecuteNonQuery(string commandText, IDictionary<string, object>? commandParameters = null, CommandType? commandType = null);
    void ExecuteReader(string commandText, Action<IDataReader> readerAction, IDictionary<string, object>? commandParameters = null, CommandType? commandType = null);

    void ExecuteReader(string commandText, Action<IDataRecord> recordAction, IDictionary<string, object>? commandParameters = null);

    /// <summary>
    /// Each row is turned into a T by the converter; the upgrader scripts call ToList on the result
    /// so every row is read up front.
    /// </summary>
    IEnumerable<T> Stream<T>(string commandText, Func<IDataRecord, T> convert, IDictionary<string, object>? commandParameters = null);
    IEnumerable<T> Stream<T>(string commandText, Func<IDataReader, IEnumerable<T>> enumerableReaderAction, IDictionary<string, object>? commandParameters = null);
    T ExecuteScalar<T>(string commandText, IDictionary<string, object>? commandParameters = null);
}
