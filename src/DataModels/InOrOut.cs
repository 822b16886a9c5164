/*
 * Tags each stored node field as a skill input or output.
 */
namespace Torritix.Remediation.Engine.DataModels
{
    public enum InOrOut
    {
        Input = 0,
        Output = 1
    }
}
