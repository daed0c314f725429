using System.Threading.Tasks;

namespace FenneTec.Runtime.AtomicProcessing;

using System;
using System.Collections.Generic;

class EventHubSender : ISendMessagesTo<EventHubDestination>
{
    readonly ThreadSafeConcurrentDictionary<EventHubDestination, Task<EventHubPartitionSender>> _senders = new();

    public async Task SendAsync(IDestination destination, IEnumerable<RoutingOperation> routingOperations, AtomicContext atomicContext)
    {
        if (destination is not EventHubDestination hubDestination)
        {
            return;
        }
        
        // Destinations that compare equal share one sender; the key is the destination itself.
        // Initialisation runs once per key; a failed one is dropped, so the next send tries again.
        var sender = _senders.GetOrAdd(hubDestination, async h =>
        {
            var s = new EventHubPartitionSender(hubDestination.Path, hubDestination.Connectionstring);
            try
            {
                await s.InitializeAsync();
            }
            catch
            {
                _senders.TryRemove(h);
                throw;
            }

            return s;
        });

        await (await sender).SendAsync(routingOperations, atomicContext).ConfigureAwait(false);
    }
}
