/*
 * Holds every input and output field recorded for each node during a run, keyed by node Id.
 */
using System.Collections.Generic;

namespace Torritix.Remediation.Engine.DataModels
{
    public class TreeData
    {
        public TreeData()
        {
            this.inOuts = new Dictionary<int, List<TreeDataField>>();
        }
        public Dictionary<int, List<TreeDataField>> inOuts { get; set; }
        /// <summary>
        /// True when the node has a field with the same direction and key whose value matches by
        /// string form, so 1 and "1" match; two null values also match, but one null does not. An
        /// unknown node gives false.
        /// </summary>
        public bool ContainsTreeDataField(int nodeId, TreeDataField tdf)
        {
            this.inOuts.TryGetValue(nodeId, out List<TreeDataField> nodeIO);
            if (nodeIO == null)
            {
                return false;
            }

            foreach (TreeDataField field in nodeIO)
            {
                if (field.InputOrOutput == tdf.InputOrOutput && field.Key == tdf.Key)
                {
                    if (field.Value == null || tdf.Value == null)
                    {
                        if (field.Value != null || tdf.Value != null)
                            continue; // if only 1 value is null, continue to the next pair 
                        else return true;
                    }

                    if (field.Value.ToString() == tdf.Value.ToString())
                    {
                        return true; // found a matching field
                    }
                }
            }
            return false;
        }
    }
}
