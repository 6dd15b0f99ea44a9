/*
 * Records describing a stepwise schedule: an initial delay in milliseconds and a list of steps,
 * each with a start point and a delay in milliseconds.
 */
using System.Collections.Generic;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public record StepwiseConfiguration(int InitialDelayMs, List<StepwiseStep> Steps);

public record StepwiseStep(int StartsAtMs, int DelayMs);
