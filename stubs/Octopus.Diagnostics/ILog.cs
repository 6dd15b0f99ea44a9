// Stand-in for Octopus.Diagnostics (a library of the product's maker, not served): a log that the
// parts write to at a level. An implementation writes entries; the level and format methods all
// come down to that one Write.
using System;
using System.Globalization;

namespace Octopus.Diagnostics;

public interface ILog
{
    void Write(LogCategory category, Exception? error, string messageText);

    void Write(LogCategory category, string messageText) => Write(category, null, messageText);

    void Trace(string messageText) => Write(LogCategory.Trace, messageText);
    void TraceFormat(string messageFormat, params object?[] args) => Trace(Format(messageFormat, args));

    void Verbose(string messageText) => Write(LogCategory.Verbose, messageText);
    void Verbose(Exception error) => Write(LogCategory.Verbose, error, error.ToString());
    void VerboseFormat(string messageFormat, params object?[] args) => Verbose(Format(messageFormat, args));

    void Info(string messageText) => Write(LogCategory.Info, messageText);
    void Info(Exception error) => Write(LogCategory.Info, error, error.ToString());
    void InfoFormat(string messageFormat, params object?[] args) => Info(Format(messageFormat, args));

    void Warn(string messageText) => Write(LogCategory.Warning, messageText);
    void Warn(Exception error, string messageText) => Write(LogCategory.Warning, error, messageText);
    void WarnFormat(string messageFormat, params object?[] args) => Warn(Format(messageFormat, args));

    void Error(string messageText) => Write(LogCategory.Error, messageText);
    void Error(Exception error) => Write(LogCategory.Error, error, error.ToString());
    void Error(Exception error, string messageText) => Write(LogCategory.Error, error, messageText);
    void ErrorFormat(string messageFormat, params object?[] args) => Error(Format(messageFormat, args));
    void ErrorFormat(Exception error, string messageFormat, params object?[] args) => Error(error, Format(messageFormat, args));

    void Fatal(string messageText) => Write(LogCategory.Fatal, messageText);

    // A message given with no arguments is written as it is, braces and all.
    private static string Format(string messageFormat, object?[] args)
        => args.Length == 0 ? messageFormat : string.Format(CultureInfo.InvariantCulture, messageFormat, args);
}
