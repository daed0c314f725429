using Microsoft.Extensions.DependencyInjection;

namespace FenneTec.Runtime.AtomicProcessing;

/// <summary>
/// The configuration of a pipeline that dispatches at once; senders register in its services.
/// </summary>
public class ImmediateDispatchingPipelineConfiguration
{
    public ImmediateDispatchingPipelineConfiguration(IServiceCollection serviceCollection)
    {
        ServiceCollection = serviceCollection;
    }

    public IServiceCollection ServiceCollection { get; }
}
