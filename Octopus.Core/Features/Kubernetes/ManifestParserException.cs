/*
 * Raised when a manifest does not load as YAML, wrapping the parser's error.
 */
using System;

namespace Octopus.Core.Features.Kubernetes;

public class ManifestParserException(string message, Exception? innerException = null) : Exception(message, innerException);
