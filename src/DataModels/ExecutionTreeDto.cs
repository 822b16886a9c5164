/*
 * JSON envelope read from InputTree and written to ExecutedTree; execution changes only the nodes
 * inside ExecutionTree.
 */
namespace Torritix.Remediation.Engine.DataModels
{
    public class ExecutionTreeDto
    {
        public int Id { get; set; }
        public string DeviceId { get; set; }
        public string TenantId { get; set; }
        public int IncidentId { get; set; }
        public Tree ExecutionTree { get; set; }
        public ExecutionStatus Status { get; set; }
    }
}
