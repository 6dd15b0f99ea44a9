/*
 * An empty marker attribute, applied here to GetInfoRequest, carrying no data.
 */
using System;

namespace Octopus.Observability.MessageContracts;

public class KubernetesMonitorInitiatedAttribute : Attribute
{
}
