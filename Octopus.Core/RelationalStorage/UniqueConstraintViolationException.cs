using System;

namespace Octopus.Core.RelationalStorage;

/// <summary>A write that would give a second document the key of one already stored.</summary>
public class UniqueConstraintViolationException(string message) : InvalidOperationException(message);
