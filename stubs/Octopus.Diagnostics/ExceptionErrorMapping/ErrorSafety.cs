// Stand-in for Octopus.Diagnostics (a library of the product's maker, not served): whether the
// message may be shown as it is.
namespace Octopus.Diagnostics.ExceptionErrorMapping;

public enum ErrorSafety
{
    Safe,
    NeverSafe
}
