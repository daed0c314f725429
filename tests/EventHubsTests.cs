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
        Assert.IsType<EventHubSender>(configuration.ServiceCollection.BuildServiceProvider().GetService<ISendMessagesTo<EventHubDestination>>());
        Assert.True(destination.Equals(new EventHubDestination("hub", "cs")));
        Assert.Equal(destination.GetHashCode(), new EventHubDestination("hub", "cs").GetHashCode());
        Assert.False(destination.Equals(new EventHubDestination("Hub", "cs")));
        Assert.False(destination.Equals(new EventHubDestination("hub", "CS")));
    }

    [Fact]
    public void CircularPoolFollowsItsRules()
    {
        var created = 0;
        var pool = new CircularPool<int>(3, () => ++created, item => item != 2);

        Assert.Equal(3, created);
        // 2 is rejected and replaced by 4, which joins the rotation.
        Assert.Equal([1, 4, 3, 1, 4, 3], Enumerable.Range(0, 6).Select(_ => pool.Get()));
        Assert.Equal(0, new CircularPool<int>(0, () => 7, item => true).Get());
        Assert.Equal(7, new CircularPool<int>(0, () => 7, item => true, true).Get());
    }
}
