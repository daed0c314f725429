using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenneTec.Runtime.AtomicProcessing;

/// <summary>
/// Sends routing operations to destinations of type <typeparamref name="TDestination"/>.
/// </summary>
public interface ISendMessagesTo<TDestination>
{
    Task SendAsync(IDestination destination, IEnumerable<RoutingOperation> routingOperations, AtomicContext atomicContext);
}
