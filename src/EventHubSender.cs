using System.Threading.Tasks;

namespace FenneTec.Runtime.AtomicProcessing;

using System;
using System.Collections.Generic;

class EventHubSender : ISendMessagesTo<EventHubDestination>
{
    readonly ThreadSafeConcurrentDictionary<int, Task<EventHubPartitionSender>> _senders = new();

    public async Task SendAsync(IDestination destination, IEnumerable<RoutingOperation> routingOperations, AtomicContext AtomicContext)
    {
        if (destination is not EventHubDestination hubDestination)
        {
            return;
        }
        
        // Destinations that compare equal share one sender; the key is the hash code alone.
        var key = hubDestination.GetHashCode();

        // Initialisation runs once per key; the cached task, including a faulted one, is reused by
        // every later send.
        var sender = _senders.GetOrAdd(key, async h =>
        {
            var s = new EventHubPartitionSender(hubDestination.Path, hubDestination.Connectionstring);
            await s.InitializeAsync();

            return s;
        });

        await (await sender).SendAsync(routingOperations, AtomicContext).ConfigureAwait(false);
    }
}
