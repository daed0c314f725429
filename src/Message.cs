namespace FenneTec.Runtime.AtomicProcessing;

/// <summary>
/// The bytes of a message.
/// </summary>
public class Message
{
    public Message(byte[] body)
    {
        Body = body;
    }

    public byte[] Body { get; }
}
