/*
 * Links an Assembly and its AssemblyName to the tree nodes whose ObjectPropertiesCollection refers
 * to it; addNode records those nodes, and removeAllNodes later detaches the assembly from each
 * node's collection and prunes nodes from their trees.
 */
using System.Collections.Generic;
using System.Reflection;

namespace SeldaNex
{
    class AssemblyProperty
    {
        internal Assembly Assembly { get; private set; }
        internal AssemblyName AssemblyName { get; private set; }

        List<Node<ObjectPropertiesCollection>> nodes = new List<Node<ObjectPropertiesCollection>>();
          
        internal AssemblyProperty(Assembly assembly, AssemblyName assemblyName) 
        {
            Assembly = assembly;
            AssemblyName = assemblyName;
        }

        internal void addNode(Node<ObjectPropertiesCollection> node)
        {
            nodes.Add(node);
        }

        internal void removeAllNodes()
        {
            ObjectPropertiesCollection map;
            foreach(Node<ObjectPropertiesCollection> node in nodes)
            {
                map = node.Data;
                // A node is removed from its tree, keyed by its data's hash code, only when
                // removeAssembly returns true.
                if ( map.removeAssembly(this) ) node.Tree.Remove(node.Data.GetHashCode()); 
            }
        }
    }
}
