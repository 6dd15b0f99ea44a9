/*
 * An exception that carries several messages; its Message joins them with the platform's newline.
 */
using System;

namespace Octopus.Git;

public class GitException : Exception
{
    public GitException(params string[] messages)
    {
        Messages = messages;
    }

    public string[] Messages { get; }

    public override string Message => string.Join(Environment.NewLine, Messages);
}
