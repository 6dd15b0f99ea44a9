// Bridge for a member of later NServiceBus versions, missing from the served 7.0.1: the handler
// context's cancellation token, which the dispatcher keeps in the context's extensions.
using System.Threading;

namespace NServiceBus
{
    public static class MessageHandlerContextExtensions
    {
        extension(IMessageHandlerContext context)
        {
            public CancellationToken CancellationToken => context.Extensions.TryGet<CancellationToken>(out var token) ? token : CancellationToken.None;
        }
    }
}
