/*
 * Holds a tree of entities, where each node pairs an entity with the link to its parent, and a
 * graph that is a list of root trees. Parent pointers are left out of JSON, so after
 * deserialisation they are null until RecurseSetParent runs on each root. AddChildNode keeps them
 * set while nodes are built.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.Base.Object
{
    public class BritezaGraphNode
    {
        public BritezaObject entity { get; set; }
        public BritezaLink relation { get; set; }
        public List<BritezaGraphNode> children { get; set; } = new List<BritezaGraphNode>();
        public long nodeId { get; set; }

        /// <summary>
        /// Kept out of JSON, since serialising it would loop back through the children.
        /// </summary>
        [JsonIgnore]
        public BritezaGraphNode parent { get; set; }

        public void AddChildNode(BritezaGraphNode _node)
        {
            this.children.Add(_node);
            _node.parent = this;
        }

        public void RecurseSetParent()
        {
            foreach (BritezaGraphNode child in this.children)
            {
                child.parent = this;
                child.RecurseSetParent();
            }
        }

        /// <summary>
        /// This node first, then each parent up to the root.
        /// </summary>
        public IList<BritezaGraphNode> GetThisToRootPath()
        {
            List<BritezaGraphNode> lstPath = new List<BritezaGraphNode>();
            // The walk stops at the first null parent, so on an unlinked tree it returns only this
            // node. For C under B under A, it returns [C, B, A].
            for (BritezaGraphNode node = this; node != null; node = node.parent)
            {
                lstPath.Add(node);
            }
            return lstPath;
        }

        /// <summary>
        /// This node and every node below it, parents before their children.
        /// </summary>
        public IList<BritezaGraphNode> GetAllNodes()
        {
            List<BritezaGraphNode> lstNode = new List<BritezaGraphNode> { this };
            foreach (BritezaGraphNode child in this.children)
            {
                lstNode.AddRange(child.GetAllNodes());
            }
            return lstNode;
        }
    }

    public class BritezaGraph
    {
        public List<BritezaGraphNode> roots { get; set; } = new List<BritezaGraphNode>();

        public IList<BritezaGraphNode> GetAllNodes()
        {
            // Roots are visited in list order, and each root's nodes come parent-first.
            return this.roots.SelectMany(root => root.GetAllNodes()).ToList();
        }
    }
}
