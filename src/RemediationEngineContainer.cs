/*
 * Builds the Lamar container for the engine: the agent, the log and the skill list are declared
 * injectable, so the host supplies those instances at runtime, and the registry maps
 * IRemediationTree to RemediationTree.
 */
using System.Collections.Generic;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Skills;
using Lamar;

namespace Torritix.Remediation.Engine
{
    public class RemediationEngineContainer
    {
        public static IContainer GetContainer()
        {
            var container = new Container(x =>
            {
                x.Injectable<IAgent>();  // Passing agent
                x.Injectable<ILog>();    // Passing the framework's ILog interface
                x.Injectable<IEnumerable<ISkill>>();
                x.IncludeRegistry<RemediationEngineRegistry>();
            });

            return container;
        }
    }
}
