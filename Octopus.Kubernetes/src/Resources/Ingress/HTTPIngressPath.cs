/*
 * Models one HTTP path entry of an ingress rule, with validity flags for its path and path type.
 * The flat Port and ServiceName properties both write into one lazily created backend, so setting
 * either one creates it and the other then lands on the same object. A backend with no values
 * reads back as null.
 */
using Newtonsoft.Json;

namespace Octopus.Kubernetes.Resources.Ingress;

internal class HTTPIngressPath
{
    private IngressBackend? backend;
    private string? pathType;

    [JsonProperty(PropertyName = "key")]
    public string? Path { get; set; }

    [YamlDotNet.Serialization.YamlIgnore]
    public bool PathValid => Path.IsEmptyOrVariable() || Path!.StartsWith("/");

    [JsonProperty(PropertyName = "option2")]
    public string PathType
    {
        get => !string.IsNullOrEmpty(pathType) ? pathType : "ImplementationSpecific";
        // Null or empty is stored as ImplementationSpecific, so the default always passes
        // PathTypeValid; whitespace is kept and then fails it.
        set => pathType = string.IsNullOrEmpty(value) ? "ImplementationSpecific" : value;
    }

    [YamlDotNet.Serialization.YamlIgnore]
    public bool PathTypeValid => PathType.IsVariableOrFixedOption("Exact", "ImplementationSpecific", "Prefix");

    public IngressBackend? Backend
    {
        get => backend?.HasValues() ?? false ? backend! : null;
        set => backend = value;
    }

    [YamlDotNet.Serialization.YamlIgnore]
    [JsonProperty(PropertyName = "value")]
    public string? Port
    {
        // Reads through Backend, so this yields null while the backend has no values.
        get => Backend?.ServicePort;
        set
        {
            if (backend == null)
                backend = new IngressBackend();

            backend.ServicePort = value;
        }
    }

    [YamlDotNet.Serialization.YamlIgnore]
    [JsonProperty(PropertyName = "option")]
    public string? ServiceName
    {
        get => backend?.ServiceName;
        set
        {
            if (backend == null)
                backend = new IngressBackend();

            backend.ServiceName = value;
        }
    }
}
