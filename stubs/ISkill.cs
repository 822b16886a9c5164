// Stand-in for the agent framework's skill interface; the engine calls none of its members.
namespace Torritix.Remediation.Skills
{
    public interface ISkill
    {
    }
}
