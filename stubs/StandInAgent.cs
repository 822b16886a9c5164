using System;
using System.Linq;

// Plain stand-in for the agent host: it holds the plugins it is given and hands out the one of
// the asked type, or null.
namespace Torritix.Client.Framework.Interfaces
{
    public class StandInAgent : IAgent
    {
        private readonly object[] _plugins;

        public StandInAgent(params object[] plugins)
        {
            _plugins = plugins;
        }

        public object FindPluginByType(Type type)
        {
            return _plugins.FirstOrDefault(type.IsInstanceOfType);
        }
    }
}
