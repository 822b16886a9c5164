// Stand-in for the agent framework's log interface: only the members the engine calls.
namespace Torritix.Client.Framework.Common
{
    public interface ILog
    {
        void Info(string message);
        void Error(string message);
        void Verbose(string message);
    }
}
