using System;
using System.Collections.Generic;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.nodes
{
    public class NodeTreeSearcher
    {
        private List<BaseNode> flattenedNodes;
        private BaseNode rootNode;

        public NodeTreeSearcher(BaseNode searchNode)
        {
            rootNode = searchNode;
            flattenedNodes = new List<BaseNode>();
            if (searchNode != null)
                FlattenDatasourceNodes(rootNode);
        }

        /// <summary>
        /// Searching in the tree for nodes with predicate check
        /// </summary>
        /// <param name="predicate">predicate</param>
        /// <returns>List of nodes which match the predicate</returns>
        public List<BaseNode> FindAllNodes(Predicate<BaseNode> predicate)
        {
            return flattenedNodes.FindAll(predicate);
        }

        /// <summary>
        /// Searching for predicate match in the tree
        /// </summary>
        /// <param name="predicate">predicate</param>
        /// <returns>true if at least one match is found</returns>
        public bool ContainsNode(Func<BaseNode, bool> predicate)
        {
            return flattenedNodes.Any(predicate);
        }

        private void FlattenDatasourceNodes(BaseNode node)
        {
            flattenedNodes.Add(node);
            foreach (var child in node.Children)
            {
                FlattenDatasourceNodes(child);
            }
        }
    }
}
