using System;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using NodaTime;

namespace Octopus.Core.Persistence.Database.ValueConverters;

/// <summary>Stores an instant as a UTC date and time offset.</summary>
public class InstantValueConverter() : ValueConverter<Instant, DateTimeOffset>(v => v.ToDateTimeOffset(), v => Instant.FromDateTimeOffset(v));
