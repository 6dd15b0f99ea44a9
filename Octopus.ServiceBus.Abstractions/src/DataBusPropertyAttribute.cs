/*
 * Marker with no data, placed at most once per property, not inherited.
 */
namespace Octopus.ServiceBus.Abstractions;

[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
public sealed class DataBusPropertyAttribute : Attribute;
