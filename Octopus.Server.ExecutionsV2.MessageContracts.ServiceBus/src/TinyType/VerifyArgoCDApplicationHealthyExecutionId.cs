/*
 * String-based ID for VerifyArgoCDApplicationHealthy executions, compared case-insensitively by
 * its base type. The parameterless constructor fills it with a new Guid's text.
 */
using System;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

public class VerifyArgoCDApplicationHealthyExecutionId : CaseInsensitiveStringTinyType
{
    public VerifyArgoCDApplicationHealthyExecutionId(string value) : base(value)
    {
    }

    public VerifyArgoCDApplicationHealthyExecutionId() : this(Guid.NewGuid().ToString())
    {
    }
}
