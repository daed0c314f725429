using System.Text;
using Azure.Messaging.EventHubs;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FenneTec.Runtime.AtomicProcessing.Tests;

public class EventHubsTests
{
    [Fact]
    public void EnableEventHubsRegistersTheSender()
    {
        var configuration = new ImmediateDispatchingPipelineConfiguration(new ServiceCollection()).EnableEventHubs();

        Assert.IsType<EventHubSender>(configuration.ServiceCollection.BuildServiceProvider().GetService<ISendMessagesTo<EventHubDestination>>());
    }

    [Fact]
    public void EventHubReturnsADestinationAndRegistersTheSender()
    {
        var configuration = new ImmediateDispatchingPipelineConfiguration(new ServiceCollection());

        var destination = Assert.IsType<EventHubDestination>(new ImmediateDispatchingPipelineConfigurationExtensionPoint(configuration).EventHub("hub", "cs"));

        Assert.Equal(("hub", "cs"), (destination.Path, destination.Connectionstring));
        // EnableEventHubs was never called here, so the EventHub call is what registered the
        // sender.
        Assert.IsType<EventHubSender>(configuration.ServiceCollection.BuildServiceProvider().GetService<ISendMessagesTo<EventHubDestination>>());
        Assert.True(destination.Equals(new EventHubDestination("hub", "cs")));
        Assert.Equal(destination.GetHashCode(), new EventHubDestination("hub", "cs").GetHashCode());
        // Equality compares both fields case-sensitively: a change of case in either one gives a
        // different destination.
        Assert.False(destination.Equals(new EventHubDestination("Hub", "cs")));
        Assert.False(destination.Equals(new EventHubDestination("hub", "CS")));
    }

    [Fact]
    public void CircularPoolFollowsItsRules()
    {
        var created = 0;
        // The factory counts up from 1, and the check rejects item 2. The pool fills its three
        // slots at construction, as created is already 3 before any Get.
        var pool = new CircularPool<int>(3, () => ++created, item => item != 2);

        Assert.Equal(3, created);
        // 2 is rejected and replaced by 4, which joins the rotation.
        Assert.Equal([1, 4, 3, 1, 4, 3], Enumerable.Range(0, 6).Select(_ => pool.Get()));
        // With size zero, Get yields default(int), which is 0, unless the fourth argument is true;
        // then it returns the factory's 7.
        Assert.Equal(0, new CircularPool<int>(0, () => 7, item => true).Get());
        Assert.Equal(7, new CircularPool<int>(0, () => 7, item => true, true).Get());
    }

    [Fact]
    public async Task SendsEachCallToTheNextPartition()
    {
        var hub = new EventHubsStandIn("hub", 3, 5681);
        var sender = Sender("hub", 5681, out var destination);

        // Both operations of one call land on the same partition, 0, and the next call moves on to
        // partition 1.
        await sender.SendAsync(destination, [Operation("a"), Operation("b")], new AtomicContext());
        await sender.SendAsync(destination, [Operation("c")], new AtomicContext());

        Assert.Equal(["0 a A", "0 b B", "1 c C"], Received(hub));
    }

    [Fact]
    public async Task EqualDestinationsShareTheRotationAndOthersAreIgnored()
    {
        var hub = new EventHubsStandIn("hub", 3, 5682);
        var sender = Sender("hub", 5682, out var destination);

        await sender.SendAsync(destination, [Operation("a")], new AtomicContext());
        // A new but equal destination continues the first one's rotation, so it lands on partition
        // 1.
        await sender.SendAsync(new EventHubDestination("hub", ConnectionString(5682)), [Operation("b")], new AtomicContext());
        // A destination of another type is sent nothing and raises no error.
        await sender.SendAsync(new OtherDestination(), [Operation("c")], new AtomicContext());
        // Swapped fields give the same hash, yet a different destination, whose connection string is not one.
        await Assert.ThrowsAsync<FormatException>(() => sender.SendAsync(new EventHubDestination(ConnectionString(5682), "hub"), [Operation("d")], new AtomicContext()));

        Assert.Equal(["0 a A", "1 b B"], Received(hub));
    }

    [Fact]
    public async Task SendingToAnUnknownHubThrowsAndTheNextSendTriesAgain()
    {
        var sender = Sender("hub", 5683, out var destination);
        using (new EventHubsStandIn("other", 3, 5683))
        {
            await Assert.ThrowsAsync<EventHubsException>(() => sender.SendAsync(destination, [Operation("a")], new AtomicContext()));
        }
        // The same port now serves the right hub. The failed send left nothing that blocks this
        // retry, which lands on partition 0.
        var hub = new EventHubsStandIn("hub", 3, 5683);

        await sender.SendAsync(destination, [Operation("b")], new AtomicContext());

        Assert.Equal(["0 b B"], Received(hub));
    }

    static string ConnectionString(int port) => $"Endpoint=sb://127.0.0.1:{port};SharedAccessKeyName=local;SharedAccessKey=local;UseDevelopmentEmulator=true";

    /// <summary>
    /// Builds a fresh service collection on each call, so every sender comes from its own provider.
    /// </summary>
    static ISendMessagesTo<EventHubDestination> Sender(string hub, int port, out IDestination destination)
    {
        var configuration = new ImmediateDispatchingPipelineConfiguration(new ServiceCollection()).EnableEventHubs();
        destination = new ImmediateDispatchingPipelineConfigurationExtensionPoint(configuration).EventHub(hub, ConnectionString(port));

        return configuration.ServiceCollection.BuildServiceProvider().GetRequiredService<ISendMessagesTo<EventHubDestination>>();
    }

    /// <summary>
    /// The upper header lets the tests check that headers arrive as the events' application
    /// properties.
    /// </summary>
    static RoutingOperation Operation(string body) => new(new Message(Encoding.UTF8.GetBytes(body)), new Dictionary<string, string> { ["upper"] = body.ToUpper() });

    static IEnumerable<string> Received(EventHubsStandIn hub) => hub.Events.Select(e => $"{e.PartitionId} {Encoding.UTF8.GetString(e.Body)} {e.Properties["upper"]}");

    class OtherDestination : IDestination
    {
    }
}
