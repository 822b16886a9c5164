/*
 * Names of the stages a tree run can report; RemediationTree stores them in TreeStatus as strings.
 */
namespace Torritix.Remediation.Engine.DataModels
{
    public enum ExecutionStatus
    {
        None = 0,
        Started = 1,
        Failed = 2,
        DiagnosisInProgress = 3,
        SolutionInProgress = 4,
        Complete = 5,
        InvalidTree = 6,
        RequiresApproval = 7
    }
}
