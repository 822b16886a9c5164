using System;

// Stand-in for the agent framework's agent interface: only the member the engine calls.
namespace Torritix.Client.Framework.Interfaces
{
    public interface IAgent
    {
        object FindPluginByType(Type type);
    }
}
