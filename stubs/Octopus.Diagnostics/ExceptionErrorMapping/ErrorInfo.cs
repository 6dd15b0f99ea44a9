// Stand-in for Octopus.Diagnostics (a library of the product's maker, not served): the error that
// an exception maps to.
namespace Octopus.Diagnostics.ExceptionErrorMapping;

public record ErrorInfo(string Message, ErrorKind Kind, ErrorSafety Safety);
