/*
 * One remediation step: the skill named by ExecutionUnit, its JSON inputs and outputs, the
 * JsonLogic rule that chooses the next child, and flags for run and approval state.
 */
namespace Torritix.Remediation.Engine.DataModels
{
    public class Node
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public int? Path { get; set; }
        public string TypeOfNode { get; set; }
        public string ExecutionUnit { get; set; }
        public string ExecutionTarget { get; set; }
        public string Input { get; set; }
        public string Output { get; set; }
        public string TraverseCondition { get; set; }
        public bool IsExecuted { get; set; }
        public bool RequiresApproval { get; set; }
        public bool IsApproved { get; set; }
    }
}
