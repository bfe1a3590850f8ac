/*
 * Wraps reflected .NET types as ObjectProperties entries and groups entries that share one full
 * name, which can come from several assemblies, into a single collection. TypeProperties takes its
 * element kind, parent name and description from the wrapped System.Type.
 * ObjectPropertiesCollection starts with one entry, adds others only if their full name and
 * assembly differ, and keeps them sorted. Equality and hashing use the full name alone. A
 * collection is flagged invalid when it holds more than one entry and any of them is a type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Xml.Schema;

namespace SeldaNex
{
    internal class TypeProperties : ObjectProperties
    {
        private System.Type _Type;
        internal System.Type Type
        {
            get
            {
                return _Type;
            }
            private set
            {
                _Type = value;
            }
        }
        
        /// <summary>
        /// ElementType comes from a cast of the type's MemberTypes value.
        /// </summary>
        internal TypeProperties(string FullName, AssemblyProperty assemblyProperty, Type Type, string Name)
            : base(FullName, assemblyProperty)
        {
            this.Type = Type;
            this.Name = Name;
            this.ElementType = (ElementTypes)this.Type.MemberType;
        }

        internal override string ParentFullName
        {
            get
            {
                // Nested types use '+' before their own name, so "A.B+C" yields "A.B"; names
                // without '+' fall back to the base rule.
                int iSeparator = this.FullName.LastIndexOf('+');
                if (iSeparator < 0)
                    return base.ParentFullName;
                else
                    return this.FullName.Substring(0, iSeparator);
            }
        }

        protected override int getCompareIdx()
        {
            return 0;
        }

        internal override ElementInfo ToElementInfo()
        {
            return new ElementInfo(this.Type);
        }

        internal override ElementDetailedInfo ToElementDetailedInfo()
        {
            return new ElementDetailedInfo(this.Type);
        }

        /// <summary>
        /// Enum is tested before Valuetype because every enum is also a value type; an interface
        /// never reports IsClass.
        /// </summary>
        internal override string getTypeDescr()
        {
            if (this.Type.IsInterface)
                return "Interface";
            else if (this.Type.IsEnum)
                return "Enum";
            else if (this.Type.IsClass)
                return "Class";
            else if (this.Type.IsValueType)
                return "Valuetype";
            else
                return "";
        }
    }


    internal class ObjectPropertiesCollection {
        private string _FullName;
        private string _PartialName;
        internal string FullName {
            get { return _FullName; }
            set { _FullName = value; }
        }

        internal string PartialName {
            get { return _PartialName; }
            set { _PartialName = value; }
        }

        List<ObjectProperties> list = new List<ObjectProperties>();

        /// <summary>
        /// A collection is never built empty; its partial name comes from the first entry's Name.
        /// </summary>
        internal ObjectPropertiesCollection(ObjectProperties o) {
            this.FullName = o.FullName;
            this.PartialName = o.Name;
            list.Add(o);
        }

        internal ObjectProperties this[int idx] {
            get { return list[idx]; }
        }

        /// <summary>
        /// An entry that Contains already matches is ignored; otherwise the list is sorted again
        /// after each add.
        /// </summary>
        internal void Add(ObjectProperties o) {
            if (!Contains(o)) {
                list.Add(o);
                list.Sort();
            }
        }

        internal bool Contains(ObjectProperties o) {
            foreach (ObjectProperties objProp in list) {
                // Two entries match only when both the full name and the assembly compare equal
                // with ==.
                if (objProp.FullName == o.FullName && objProp.AssemblyProperty == o.AssemblyProperty)
                    return true;
            }
            return false;
        }

        internal bool isValid {
            get {
                System.Diagnostics.Debug.Assert(list.Count > 0);
                // One name with several entries is invalid if any of them is a type, e.g. a class
                // and another element that share "A.B".
                if (list.Count > 1) {
                    foreach (ObjectProperties objProp in list)
                    {
                        if (objProp is TypeProperties)
                            return false;
                    }
                }
                return true;
            }
        }

        internal virtual bool removeAssembly(AssemblyProperty assemblyProperty) {
            int idx = 0;
            // The index grows only when nothing is removed, so the entry shifted into a removed
            // slot is still checked.
            while (idx < list.Count) {
                if (list[idx].AssemblyProperty == assemblyProperty)
                    list.RemoveAt(idx);
                else
                    ++idx;
            }
            // True means the collection is now empty.
            return list.Count == 0;
        }

        public override int GetHashCode() {
            return this.FullName.GetHashCode();
        }

        public override bool Equals(object obj) {
            if (obj is ObjectPropertiesCollection)
                return FullName.Equals(((ObjectPropertiesCollection)obj).FullName);	
            else
                return false;
        }

        public override string ToString() {
            // For example, this gives Class name="A.B" valid="false".
            string ret = this.getTypeDescription() + " name=\"" + this.FullName + "\"";
            string invalidText = "";
            if (isValid == false)
                invalidText = " valid=\"false\"";
            return ret + invalidText;
        }

        public string getTypeDescription() {
            // The first entry's kind stands for the whole group; "BAD" appears only when the list
            // is empty.
            return list.Count>0 ? list[0].getTypeDescr() : "BAD";
        }
    }
}
