/*
 * Describes what the types tree stores for one assembly's namespace or type: full and short name,
 * element kind and the owning AssemblyProperty. Subclasses supply the sort index that CompareTo
 * compares in ascending order. They also turn themselves into the ElementInfo and
 * ElementDetailedInfo replies; NamespaceProperties is the namespace kind.
 */
using System;

namespace SeldaNex
{
    /// <summary>
    /// a namespace or a type of one assembly, as the types tree holds it
    /// </summary>
    internal abstract class ObjectProperties : IComparable
    {
        internal string FullName { get; private set; }
        internal string Name { get; set; }
        internal ElementTypes ElementType { get; set; }
        internal AssemblyProperty AssemblyProperty { get; private set; }

        internal ObjectProperties(string fullName, AssemblyProperty assemblyProperty)
        {
            FullName = fullName;
            AssemblyProperty = assemblyProperty;
        }

        /// <summary>
        /// The text before the last '.', or "" when there is none.
        /// </summary>
        internal virtual string ParentFullName
        {
            get
            {
                int iSeparator = FullName.LastIndexOf('.');
                // Example: Shop.Sub.Inner gives Shop.Sub, and Loose gives the root's empty name.
                return iSeparator < 0 ? "" : FullName.Substring(0, iSeparator);
            }
        }

        /// <summary>
        /// Orders a type before a namespace of the same name.
        /// </summary>
        protected abstract int getCompareIdx();

        public int CompareTo(object obj)
        {
            // Only the two indexes are compared, not names; obj must be an ObjectProperties, or
            // the cast throws.
            return getCompareIdx().CompareTo(((ObjectProperties)obj).getCompareIdx());
        }

        internal abstract ElementInfo ToElementInfo();
        internal abstract ElementDetailedInfo ToElementDetailedInfo();
        internal abstract string getTypeDescr();
    }

    internal class NamespaceProperties : ObjectProperties
    {
        internal NamespaceProperties(string fullName, AssemblyProperty assemblyProperty)
            : base(fullName, assemblyProperty)
        {
            // Shop.Sub gets Name Sub. A name without a dot, including the root's empty one, is
            // kept whole because LastIndexOf gives -1.
            Name = fullName.Substring(fullName.LastIndexOf('.') + 1);
            ElementType = ElementTypes.Namespace;
        }

        protected override int getCompareIdx()
        {
            return 1;
        }

        internal override ElementInfo ToElementInfo()
        {
            return new ElementInfo(Name, ElementTypes.Namespace);
        }

        internal override ElementDetailedInfo ToElementDetailedInfo()
        {
            // For a namespace, typeName holds its full name rather than a type's.
            return new ElementDetailedInfo(Name, ElementTypes.Namespace, FullName);
        }

        internal override string getTypeDescr()
        {
            return "Namespace";
        }
    }
}
