/*
 * An empty marker attribute, applied here to FetchEventsRequest and PruneOtherVersionsCommand.
 */
using System;

namespace Octopus.Observability.MessageContracts;

public class OctopusServerInitiatedAttribute : Attribute
{
}
