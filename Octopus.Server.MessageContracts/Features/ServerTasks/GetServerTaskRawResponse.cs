/*
 * Raw task log text, together with a suggested file name for it.
 */
namespace Octopus.Server.MessageContracts.Features.ServerTasks;

public record GetServerTaskRawResponse(string Contents, string PreferredFileName);
