using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Octopus.TinyTypes;

namespace Octopus.Core.Persistence.Database;

/// <summary>Stores a string tiny type as its value.</summary>
public class TinyTypeConverter<T>() : ValueConverter<T, string>(v => v.Value, v => (T)TinyType<string>.Create(typeof(T), v)) where T : TinyType<string>;
