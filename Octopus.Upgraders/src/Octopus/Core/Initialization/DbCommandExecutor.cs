/*
 * Runs SQL through a command obtained fresh from the supplied factory on every call. Each call
 * sets the command's text, optional command type and parameters in SetCommandTextAndParameters,
 * then disposes the command when done. ExecuteNonQuery and ExecuteScalar return one result, and
 * the ExecuteReader overloads hand the open reader, or each row in turn, to a callback. The Stream
 * overloads yield rows lazily, so the reader stays open while the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Octopus.Core.Initialization
{
    public class DbCommandExecutor : IDbCommandExecutor
    {
        /// <summary>
        /// Each command this returns is disposed by the method that asked for it, so it must
        /// produce a new one per call.
        /// </summary>
        readonly Func<IDbCommand> commandFactory;

        public DbCommandExecutor(Func<IDbCommand> commandFactory)
        {
            this.commandFactory = commandFactory;
        }

        public int ExecuteNonQuery(string commandText, IDictionary<string, object> commandParameters = null, CommandType? commandType = null)
        {
            using (var command = commandFactory())
            {
                SetCommandTextAndParameters(command, commandText, commandParameters, commandType);
                return command.ExecuteNonQuery();
            }
        }

        public void ExecuteReader(string commandText, Action<IDataReader> readerAction, IDictionary<string, object> commandParameters = null, CommandType? commandType = null)
        {
            using (var command = commandFactory())
            {
                SetCommandTextAndParameters(command, commandText, commandParameters, commandType);
                using (var reader = command.ExecuteReader())
                {
                    readerAction(reader);
                }
            }
        }

        /// <summary>
        /// The same reader object is passed for every row, so the callback must copy out any values
        /// it wants to keep rather than hold on to the record. No command type can be given here,
        /// so the provider default applies.
        /// </summary>
        public void ExecuteReader(string commandText, Action<IDataRecord> recordAction, IDictionary<string, object> commandParameters = null)
        {
            ExecuteReader(commandText, reader =>
            {
                while (reader.Read())
                {
                    recordAction(reader);
                }
            }, commandParameters);
        }

        /// <summary>
        /// As an iterator, nothing runs until enumeration starts; the command and reader then stay
        /// open until the loop ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<T> Stream<T>(string commandText, Func<IDataRecord, T> convert, IDictionary<string, object> commandParameters = null)
        {
            using (var command = commandFactory())
            {
                SetCommandTextAndParameters(command, commandText, commandParameters);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        yield return convert(reader);
                }
            }
        }

        public IEnumerable<T> Stream<T>(string commandText, Func<IDataReader, IEnumerable<T>> enumerableReaderAction, IDictionary<string, object> commandParameters = null)
        {
            using (var command = commandFactory())
            {
                SetCommandTextAndParameters(command, commandText, commandParameters);
                // Unlike the other overload, the query executes when this method is called;
                // ReadAll then takes over the reader and disposes it once enumeration ends.
                var reader = command.ExecuteReader();
                return ReadAll();

                IEnumerable<T> ReadAll()
                {
                    using (reader)
                    {
                        foreach (var item in enumerableReaderAction(reader))
                            yield return item;
                    }
                }
            }
        }

        public T ExecuteScalar<T>(string commandText, IDictionary<string, object> commandParameters = null)
        {
            using (var command = commandFactory())
            {
                SetCommandTextAndParameters(command, commandText, commandParameters);
                // The cast unboxes, so T must match the returned value's exact type: a COUNT(*)
                // that yields an int can't be read as long.
                return (T)command.ExecuteScalar();
            }
        }

        static void SetCommandTextAndParameters(IDbCommand command, string commandText, IDictionary<string, object> commandParameters,
            CommandType? commandType = null)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            command.CommandText = commandText;
            if (commandType != null)
                command.CommandType = (CommandType)commandType;

            if (commandParameters == null)
                return;

            foreach (var par in commandParameters)
            {
                // A byte array gets an explicit Binary type; for any other value, SqlParameter
                // infers the type from the value.
                var commandParameter = par.Value is byte[] bytes
                    ? new SqlParameter(par.Key, SqlDbType.Binary) {Value = bytes}
                    : new SqlParameter(par.Key, par.Value);

                command.Parameters.Add(commandParameter);
            }
        }
    }
}
