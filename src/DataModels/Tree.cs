/*
 * Recursive tree shape; the IsRoot and IsLeaf flags come from the JSON, not from a node's
 * position.
 */
using System.Collections.Generic;

namespace Torritix.Remediation.Engine.DataModels
{
    public class Tree
    {
        public Node Node { get; set; }
        public bool IsRoot { get; set; }
        public bool IsLeaf { get; set; }
        public IList<Tree> Children { get; set; }
    }
}
