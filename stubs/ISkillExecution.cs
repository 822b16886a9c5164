using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

// Stand-in for the agent's skill runner plugin: only the member the engine calls.
namespace Torritix.Remediation.Agent.Plugin.Skills
{
    public interface ISkillExecution
    {
        Task<Dictionary<string, object>> ExecuteSkillAsync(string skillName, Dictionary<string, object> input, CancellationToken cancellationToken);
    }
}
