namespace FenneTec.Runtime.AtomicProcessing;

/// <summary>
/// Where destinations are configured.
/// </summary>
public class RoutingConfiguration
{
}
