using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Octopus.TinyTypes;

namespace Octopus.Core.Persistence.Database.ValueConverters;

/// <summary>Stores a tiny type as the value it wraps.</summary>
public class TinyTypeValueConverter<TTinyType, TValue>() : ValueConverter<TTinyType, TValue>(v => v.Value, v => TinyType<TValue>.Create<TTinyType>(v))
    where TTinyType : TinyType<TValue>
    where TValue : notnull;
