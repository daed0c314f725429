using System;

namespace FenneTec.Runtime.AtomicProcessing
{
#nullable enable
    public class EventHubDestination : IDestination, IEquatable<EventHubDestination>
    {
        /// <summary>
        /// Gets the path of the event hub.
        /// </summary>
        /// <value>An <see cref="string"/> object.</value>
        public String? Path
        {
            get; private set;
        }
        /// <summary>
        /// Gets the connection string of the event hub.
        /// </summary>
        /// <value>An <see cref="string"/> object.</value>
        public String? Connectionstring
        {
            get; private set;
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="connectionstring">The connectionstring.</param>
        public EventHubDestination(String? path, string? connectionstring)
        {
            Path = path;
            Connectionstring = connectionstring;
        }

        /// <inheritdoc/>
        public override bool Equals(object? other)
        {
            // Any argument that is not an EventHubDestination becomes null here, so it compares
            // unequal.
            return Equals(other as EventHubDestination);
        }

        /// <inheritdoc/>
        public bool Equals(EventHubDestination? other)
        {
            // String == is ordinal and case-sensitive, and two null values match, so a destination
            // with both fields null equals another like it.
            if (other != null && Path == other.Path && Connectionstring == other.Connectionstring)
                return true;

            return false;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int pathHash = Path == null ? 0 : Path.GetHashCode();
            int connectionstringHash = Connectionstring == null ? 0 : Connectionstring.GetHashCode();
            // Null fields hash as 0, so equal destinations always produce equal hashes.
            return pathHash ^ connectionstringHash;
        }
    }
}
