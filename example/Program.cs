// Does the pipeline's part: configures Event Hubs, routes to one event hub and sends each argument
// as a call of its own.
using System.Text;
using FenneTec.Runtime.AtomicProcessing;
using Microsoft.Extensions.DependencyInjection;

var configuration = new ImmediateDispatchingPipelineConfiguration(new ServiceCollection()).EnableEventHubs();
var destination = new ImmediateDispatchingPipelineConfigurationExtensionPoint(configuration).EventHub(
    Environment.GetEnvironmentVariable("EVENTHUB_PATH") ?? "hub",
    Environment.GetEnvironmentVariable("EVENTHUB_CONNECTIONSTRING") ?? "Endpoint=sb://127.0.0.1:5672;SharedAccessKeyName=local;SharedAccessKey=local;UseDevelopmentEmulator=true");
var sender = configuration.ServiceCollection.BuildServiceProvider().GetRequiredService<ISendMessagesTo<EventHubDestination>>();

for (var i = 0; i < args.Length; i++)
{
    var headers = new Dictionary<string, string> { ["position"] = $"{i}" };
    await sender.SendAsync(destination, [new RoutingOperation(new Message(Encoding.UTF8.GetBytes(args[i])), headers)], new AtomicContext());
    Console.WriteLine($"sent {args[i]} (position {i})");
}
