/*
 * Lamar registration that resolves IRemediationTree to RemediationTree.
 */
using Lamar;

namespace Torritix.Remediation.Engine
{
    public class RemediationEngineRegistry: ServiceRegistry
    {
        public RemediationEngineRegistry()
        {
            For<IRemediationTree>().Use<RemediationTree>();
        }
    }
}
