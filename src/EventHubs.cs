/*
 * Registers EventHubSender as the singleton sender for EventHubDestination in the pipeline's
 * service collection. EventHub also returns a destination built from the given path and connection
 * string.
 */
using Microsoft.Extensions.DependencyInjection;

namespace FenneTec.Runtime.AtomicProcessing;

public static class EventHubs
{
    /// <summary>
    /// The cast reaches the service collection and throws if the configuration is another type.
    /// </summary>
    public static IDestination EventHub(this RoutingConfiguration configuration, string path, string connectionstring)
    {
        ((ImmediateDispatchingPipelineConfigurationExtensionPoint)configuration).Configuration.ServiceCollection.AddSingleton<ISendMessagesTo<EventHubDestination>, EventHubSender>();

        return new EventHubDestination(path, connectionstring);
    }

    /// <summary>
    /// Enables the message pipeline to send messages to Event Hubs.
    /// </summary>
    public static ImmediateDispatchingPipelineConfiguration EnableEventHubs(
        this ImmediateDispatchingPipelineConfiguration configuration)
    {
        configuration.ServiceCollection.AddSingleton<ISendMessagesTo<EventHubDestination>, EventHubSender>();

        return configuration;
    }
}
