using System.Collections.Generic;

namespace FenneTec.Runtime.AtomicProcessing;

/// <summary>
/// A message to send, with its headers.
/// </summary>
public class RoutingOperation
{
    public RoutingOperation(Message message, IDictionary<string, string> headers)
    {
        Message = message;
        Headers = headers;
    }

    public Message Message { get; }

    public IDictionary<string, string> Headers { get; }
}
