namespace FenneTec.Runtime.AtomicProcessing;

/// <summary>
/// The context of one pipeline call, handed through to the senders.
/// </summary>
public class AtomicContext
{
}
