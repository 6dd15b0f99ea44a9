/*
 * A case-insensitive string id for stored Kubernetes sensitive-value records, marked as an id tiny
 * type.
 */
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Core.Model.Kubernetes;

public class KubernetesExecutionSensitiveValuesId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public KubernetesExecutionSensitiveValuesId(string value) : base(value)
    {
    }
}
