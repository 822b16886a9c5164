using System;

// Plain stand-in for the agent's log: writes each message to standard error.
namespace Torritix.Client.Framework.Common
{
    public class StandardErrorLog : ILog
    {
        public void Info(string message) => Console.Error.WriteLine("INFO " + message);
        public void Error(string message) => Console.Error.WriteLine("ERROR " + message);
        public void Verbose(string message) => Console.Error.WriteLine("VERBOSE " + message);
    }
}
