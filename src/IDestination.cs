namespace FenneTec.Runtime.AtomicProcessing;

/// <summary>
/// Where the pipeline routes messages to.
/// </summary>
public interface IDestination
{
}
