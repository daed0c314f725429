/*
 * Wraps a pipeline configuration so that routing extensions, such as the EventHub call in Program,
 * can register their senders in its service collection.
 */
namespace FenneTec.Runtime.AtomicProcessing;

/// <summary>
/// The routing configuration of an <see cref="ImmediateDispatchingPipelineConfiguration"/>.
/// </summary>
public class ImmediateDispatchingPipelineConfigurationExtensionPoint : RoutingConfiguration
{
    public ImmediateDispatchingPipelineConfigurationExtensionPoint(ImmediateDispatchingPipelineConfiguration configuration)
    {
        Configuration = configuration;
    }

    public ImmediateDispatchingPipelineConfiguration Configuration { get; }
}
