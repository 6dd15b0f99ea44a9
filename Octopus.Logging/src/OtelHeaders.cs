namespace Octopus.Logging;

/// <summary>
/// Keeps the raw variable text; parsing is deferred to GetValues, so malformed input only throws
/// when headers are read.
/// </summary>
public record OtelHeaders(string OriginalEnvironmentVariableValue)
{
    public OtelHeader[] GetValues()
    {
        // The format is a comma separated list of <key>=<value> key-value pairs
        var partialValues = OriginalEnvironmentVariableValue.Split(",");

        return partialValues.Select(CreateFromPartialEnvironmentVariableValue).ToArray();
    }

    static OtelHeader CreateFromPartialEnvironmentVariableValue(string partialEnvironmentVariableValue)
    {
        // Only the first '=' separates key from value, so a value may contain '=' (such as
        // base64 padding).
        var split = partialEnvironmentVariableValue.Split("=", 2);
        if (split.Length != 2)
            throw new ArgumentException($"Environment variable is not a key-value pair separated by '=': {partialEnvironmentVariableValue}");
        var (key, value) = (split[0], split[1]);

        return new(key, value);
    }
}
