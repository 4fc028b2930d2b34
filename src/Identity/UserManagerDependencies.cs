/*
 * Holds an ILoggerFactory passed to its constructor and exposes it through a read-only property.
 */
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Identity
{
    public class UserManagerDependencies
    {
        public ILoggerFactory LoggerFactory { get; }

        public UserManagerDependencies(ILoggerFactory loggerFactory)
        {
            LoggerFactory = loggerFactory;
        }
    }
}
