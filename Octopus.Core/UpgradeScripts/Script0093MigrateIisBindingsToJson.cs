using System;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Core.UpgradeScripts;

/// <summary>
/// IIS web site bindings were once kept as text, "protocol/address:port:host" entries separated by
/// '|' (or new lines); they are now a JSON list of bindings. Imports of older exports convert them.
/// </summary>
public static class Script0093MigrateIisBindingsToJson
{
    public static bool IsJsonFormat(string bindings)
    {
        var trimmed = bindings.TrimStart();
        return trimmed.StartsWith("[", StringComparison.Ordinal) || trimmed.StartsWith("{", StringComparison.Ordinal);
    }

    /// <summary>Splits the text form into bindings, as the step that deploys to IIS read it.</summary>
    public static IReadOnlyList<Dictionary<string, object?>> SplitFunctionLikeInCalamari(string bindings)
        => bindings.Split(['|', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(ParseBinding)
            .ToList();

    static Dictionary<string, object?> ParseBinding(string binding)
    {
        var slash = binding.IndexOf('/');
        var protocol = slash < 0 ? "http" : binding[..slash];
        var parts = (slash < 0 ? binding : binding[(slash + 1)..]).Split(':');
        return new Dictionary<string, object?>
        {
            ["protocol"] = protocol,
            ["ipAddress"] = parts.ElementAtOrDefault(0) is { Length: > 0 } address ? address : "*",
            ["port"] = parts.ElementAtOrDefault(1) is { Length: > 0 } port ? port : protocol == "https" ? "443" : "80",
            ["host"] = parts.ElementAtOrDefault(2) ?? string.Empty,
            ["thumbprint"] = null,
            ["requireSni"] = false,
            ["enabled"] = true
        };
    }
}
