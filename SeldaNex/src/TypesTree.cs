using System.Collections.Generic;
using System.Text;

namespace SeldaNex
{
    /// <summary>
    /// a node of the types tree
    /// </summary>
    internal class Node<T>
    {
        internal T Data { get; private set; }
        internal TypesTree Tree { get; private set; }
        internal Node<T> Parent { get; private set; }
        internal List<Node<T>> Children = new List<Node<T>>();

        internal Node(TypesTree tree, Node<T> parent, T data)
        {
            Tree = tree;
            Parent = parent;
            Data = data;
        }

        internal List<T> GetChildrenData()
        {
            return Children.ConvertAll(child => child.Data);
        }
    }

    /// <summary>
    /// The namespaces and types of the loaded assemblies, each node keyed by the hash of its full
    /// name. The global namespace "" is the root. It holds an entry of no assembly, so unloading
    /// never empties it.
    /// </summary>
    internal class TypesTree
    {
        Dictionary<int, Node<ObjectPropertiesCollection>> nodes = new Dictionary<int, Node<ObjectPropertiesCollection>>();
        Node<ObjectPropertiesCollection> root;

        internal TypesTree()
        {
            root = new Node<ObjectPropertiesCollection>(this, null, new ObjectPropertiesCollection(new NamespaceProperties("", null)));
            nodes.Add(root.Data.GetHashCode(), root);
        }

        internal Node<ObjectPropertiesCollection> GetNode(int key)
        {
            Node<ObjectPropertiesCollection> node;
            nodes.TryGetValue(key, out node);
            return node;
        }

        /// <summary>
        /// A name already in the tree gets op added to its node. Otherwise a child of parentNode
        /// is made for it.
        /// </summary>
        internal Node<ObjectPropertiesCollection> Add(Node<ObjectPropertiesCollection> parentNode, ObjectProperties op)
        {
            Node<ObjectPropertiesCollection> node = GetNode(op.FullName.GetHashCode());
            if (node != null)
                node.Data.Add(op);
            else
            {
                node = new Node<ObjectPropertiesCollection>(this, parentNode, new ObjectPropertiesCollection(op));
                parentNode.Children.Add(node);
                nodes.Add(node.Data.GetHashCode(), node);
            }
            return node;
        }

        /// <summary>
        /// A key already removed is ignored, since an assembly can hold one node several times.
        /// </summary>
        internal void Remove(int key)
        {
            Node<ObjectPropertiesCollection> node = GetNode(key);
            if (node != null)
            {
                nodes.Remove(key);
                node.Parent.Children.Remove(node);
            }
        }

        internal bool isValid(Node<ObjectPropertiesCollection> node)
        {
            return node.Data.isValid;
        }

        internal string getTypesTreeXML()
        {
            StringBuilder xml = new StringBuilder();
            appendNodeXML(root, xml);
            return xml.ToString();
        }

        private static void appendNodeXML(Node<ObjectPropertiesCollection> node, StringBuilder xml)
        {
            xml.Append("<" + node.Data + ">");
            foreach (Node<ObjectPropertiesCollection> child in node.Children)
                appendNodeXML(child, xml);
            xml.Append("</" + node.Data.getTypeDescription() + ">");
        }
    }
}
