/*
 * Sends batches of routing operations to one event hub, spreading them over its partitions.
 * InitializeAsync reads the partition ids with a short-lived client. It then fills a CircularPool
 * with one producer client per partition, each paired with its partition id. SendAsync must run
 * only after that. It takes the next pair from the pool and sends all converted events to that
 * partition in one call.
 */
using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Producer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FenneTec.Runtime.AtomicProcessing;

internal class EventHubPartitionSender
{
    CircularPool<(EventHubProducerClient, string)> _pool;
    string _path;
    string _connectionString;

    internal EventHubPartitionSender(string path, string connectionString)
    {
        _path = path;
        _connectionString = connectionString;
    }

    internal async Task InitializeAsync()
    {
        await using var ingressClient = new EventHubProducerClient(_connectionString, _path);
        var partitionIds = await ingressClient.GetPartitionIdsAsync();

        var partitionIndex = 0;
        // The pool's factory calls this once per item. Validation always passes and overflow
        // creation is off, so only the constructor's partitionIds.Length calls happen and the
        // index stays in range.
        string Next()
        {
            var next = partitionIds[partitionIndex];
            partitionIndex++;

            return next;
        }

        _pool = new CircularPool<(EventHubProducerClient, string)>(partitionIds.Length,
            () => (new EventHubProducerClient(_connectionString, _path), Next()), 
            (o) => true,
            false);
    }

    internal Task SendAsync(IEnumerable<RoutingOperation> messages, AtomicContext atomicContext)
    {
        var eventData = messages.Select(m => ToEventData(m.Message.Body, m.Headers)).ToArray();

        // Get rotates the pool, so with three partitions successive sends go to partitions 0, 1,
        // 2, then 0 again.
        var (sender, partitionId) = _pool.Get();

        return sender.SendAsync(eventData, new SendEventOptions() { PartitionId = partitionId });
    }

    static EventData ToEventData(ReadOnlyMemory<byte> body, IDictionary<string, string> headers)
    {
        var eventData = new EventData(body);
        // Each header becomes an application property on the event.
        foreach (var item in headers)
        {
            eventData.Properties.Add(item.Key, item.Value);
        }
        return eventData;
    }
}
