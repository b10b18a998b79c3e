/*
 * Singleton keeping the node descriptor list, a folder and name for new nodes, and the last node
 * created.
 */
using System.Collections.Generic;

namespace Magic.Generator
{
    public class NodesCreator : SingletonScriptableObject<NodesCreator>
    {
        public List<NodeDescriptor> allNodes = new List<NodeDescriptor>();
        public string nodesFolder;
        public string newNodeName;
        public NodeDescriptor lastCreatedNode;
    }
}
