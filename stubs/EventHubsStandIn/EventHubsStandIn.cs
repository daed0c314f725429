// A stand-in for the Azure Event Hubs service, which can't be had here: an AMQP 1.0 listener on
// 127.0.0.1 that serves one hub of a few partitions. It answers the client's hub reads and token
// puts, and keeps and prints each event that it receives.
using System.Collections.Concurrent;
using Amqp;
using Amqp.Framing;
using Amqp.Listener;
using Amqp.Sasl;
using Amqp.Types;

new EventHubsStandIn(args.ElementAtOrDefault(0) ?? "hub", int.Parse(args.ElementAtOrDefault(1) ?? "3"), int.Parse(args.ElementAtOrDefault(2) ?? "5672"));
Thread.Sleep(Timeout.Infinite);

public record ReceivedEvent(string PartitionId, byte[] Body, Map Properties);

public class EventHubsStandIn : ILinkProcessor, IDisposable
{
    readonly string _hub;
    readonly ContainerHost _host;
    readonly string[] _partitionIds;

    public ConcurrentQueue<ReceivedEvent> Events { get; } = new();

    public EventHubsStandIn(string hub, int partitions, int port)
    {
        _hub = hub;
        _partitionIds = Enumerable.Range(0, partitions).Select(i => i.ToString()).ToArray();
        _host = new ContainerHost(new Address($"amqp://127.0.0.1:{port}"));
        _host.Listeners[0].SASL.EnableMechanism("MSSBCBS", new TokenSaslProfile());
        _host.RegisterRequestProcessor("$management", new RequestProcessor(ReadHub));
        _host.RegisterRequestProcessor("$cbs", new RequestProcessor(_ => new Message { ApplicationProperties = Status(202) }));
        _host.RegisterLinkProcessor(this);
        _host.Open();
        Console.WriteLine($"Event hub '{hub}' with {partitions} partitions on 127.0.0.1:{port}");
    }

    Message ReadHub(Message request) => (string)request.ApplicationProperties["name"] != _hub
        ? new Message { ApplicationProperties = Status(404) }
        : new Message(new Map
        {
            ["name"] = _hub,
            ["type"] = "com.microsoft:eventhub",
            ["created_at"] = DateTime.UtcNow,
            ["partition_count"] = _partitionIds.Length,
            ["partition_ids"] = _partitionIds,
        }) { ApplicationProperties = Status(200) };

    public void Dispose() => _host.Close();

    static ApplicationProperties Status(int code) => new() { ["status-code"] = code, ["status-description"] = $"status-code: {code}" };

    public void Process(AttachContext attachContext)
    {
        // A producer attaches to "/<hub>/Partitions/<id>".
        var path = ((Target)attachContext.Attach.Target).Address.Split('/');
        if (path.Length != 4 || path[1] != _hub || path[2] != "Partitions" || !_partitionIds.Contains(path[3]))
        {
            attachContext.Complete(new Error(ErrorCode.NotFound));
            return;
        }

        attachContext.Link.InitializeReceiver(100, (link, message, state, partitionId) =>
        {
            // Several events in one send come as one message with a data section per event.
            var events = message.Body is Data[] sections
                ? sections.Select(d => Message.Decode(new ByteBuffer(d.Binary, 0, d.Binary.Length, d.Binary.Length)))
                : [message];
            foreach (var e in events)
            {
                var received = new ReceivedEvent((string)partitionId, (byte[])e.Body, e.ApplicationProperties?.Map ?? new Map());
                Events.Enqueue(received);
                Console.WriteLine($"partition {received.PartitionId}: {System.Text.Encoding.UTF8.GetString(received.Body)} {string.Join(", ", received.Properties.Select(p => $"{p.Key}={p.Value}"))}");
            }

            link.DisposeMessage(message, new Accepted(), true);
        }, path[3]);
        attachContext.Attach.MaxMessageSize = 1048576;
        attachContext.Link.CompleteAttach(attachContext.Attach, null);
    }

    class RequestProcessor(Func<Message, Message> answer) : IRequestProcessor
    {
        public int Credit => 100;

        public void Process(RequestContext requestContext) => requestContext.Complete(answer(requestContext.Message));
    }

    // The client offers only MSSBCBS and sends its tokens over $cbs later, so any init is accepted.
    class TokenSaslProfile() : SaslProfile("MSSBCBS")
    {
        protected override DescribedList GetStartCommand(string hostname) => null;

        protected override DescribedList OnCommand(DescribedList command) => new SaslOutcome { Code = SaslCode.Ok };

        protected override ITransport UpgradeTransport(ITransport transport) => transport;
    }
}
