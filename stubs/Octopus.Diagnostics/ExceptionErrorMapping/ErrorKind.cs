// Stand-in for Octopus.Diagnostics (a library of the product's maker, not served).
namespace Octopus.Diagnostics.ExceptionErrorMapping;

public enum ErrorKind
{
    UserCorrectable
}
