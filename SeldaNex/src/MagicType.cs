/*
 * Decides whether a value of one host or .NET type may be assigned to another, and how close the
 * fit is. MagicTypeDesciption is the XML form of a host type. MagicType comes in three kinds:
 * DotNetType wraps a .NET Type, SimpleMagicType a plain storage kind, and VectorType a vector
 * whose Element is another MagicType. Each isAssignableFrom switches on the source's concrete
 * class, returns whether assignment works and sets matchRank, where lower is closer; the vector
 * and array cases recurse into element types.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SeldaNex
{
    /// <summary>
    /// the host's storage kinds of a value
    /// </summary>
    public enum StorageAttr
    {
        Alpha, Unicode, Numeric, Boolean, Date, Time, Blob,
        /// <summary>a vector, its cells' kind in cellStorageAttr</summary>
        BlobVector,
        /// <summary>a .NET object of type DotNetTypeName</summary>
        BlobDotNet
    }

    /// <summary>
    /// a host type as the host describes it in XML
    /// </summary>
    public class MagicTypeDesciption
    {
        /// <summary>
        /// Only DotNetTypeName is an XML attribute; storageAttr, cellStorageAttr, byRef and rank
        /// are written as child elements.
        /// </summary>
        public StorageAttr storageAttr;
        public StorageAttr cellStorageAttr;
        [XmlAttribute]
        public string DotNetTypeName;
        public bool byRef;
        public int rank;
    }

    /// <summary>
    /// A host type that a value may be assigned to. matchRank tells how good a match is: the lower
    /// the better.
    /// </summary>
    internal abstract class MagicType
    {
        internal bool ByRef { get; private set; }

        protected MagicType(bool byRef)
        {
            ByRef = byRef;
        }

        internal abstract bool isAssignableFrom(MagicType source, bool isExplicit, out int matchRank);
    }

    internal class DotNetType : MagicType
    {
        internal Type Type { get; private set; }

        internal DotNetType(Type type, bool byRef)
            : base(byRef)
        {
            Type = type;
        }

        internal override bool isAssignableFrom(MagicType source, bool isExplicit, out int matchRank)
        {
            matchRank = 0;
            if (source is DotNetType)
            {
                Type sourceType = ((DotNetType)source).Type;
                // the number of base steps from the source up to this type, or one past the whole
                // chain when this type is not on it (an interface)
                for (Type t = sourceType; t != null && t != Type; t = t.BaseType)
                    matchRank++;

                // Implicitly only widening works; with isExplicit, a downcast (target assignable
                // to source) or any pair of primitive numerics also passes. Example: target Object
                // with source String walks String and then stops at Object, so matchRank is 1.
                return Type.IsAssignableFrom(sourceType) ||
                    isExplicit && (sourceType.IsAssignableFrom(Type) || isPrimitiveNumeric(Type) && isPrimitiveNumeric(sourceType));
            }

            if (source is SimpleMagicType)
            {
                SimpleMagicType simple = (SimpleMagicType)source;
                // Example: a Numeric source into an Int32 target ranks 4, its index in the Numeric
                // table. An Object target is absent from every table, so it ranks just past the
                // table (7 for Numeric), and any listed type beats it.
                matchRank = simple.rankOf(Type);
                if (matchRank < 0 && Type == typeof(object))
                    matchRank = simple.DotNetTypes.Length;
                return matchRank >= 0;
            }

            if (source is VectorType)
            {
                // A vector into an array compares element types and takes their matchRank. Any
                // other target accepts a vector only if it is Object or Array, with rank 0.
                if (Type.IsArray)
                    return new DotNetType(Type.GetElementType(), false).isAssignableFrom(((VectorType)source).Element, isExplicit, out matchRank);
                return Type == typeof(object) || Type == typeof(Array);
            }

            return false;
        }

        private static bool isPrimitiveNumeric(Type type)
        {
            TypeCode code = Type.GetTypeCode(type);
            // The range runs SByte through Double in TypeCode order, so Char and Decimal are left
            // out. An enum fails IsPrimitive even though its TypeCode is numeric.
            return type.IsPrimitive && code >= TypeCode.SByte && code <= TypeCode.Double;
        }
    }

    internal class SimpleMagicType : MagicType
    {
        /// <summary>
        /// the .NET types that hold each kind, best first
        /// </summary>
        private static readonly Dictionary<StorageAttr, Type[]> dotNetTypes = new Dictionary<StorageAttr, Type[]>()
        {
            { StorageAttr.Alpha, new Type[] { typeof(String), typeof(Char) } },
            { StorageAttr.Unicode, new Type[] { typeof(String), typeof(Char) } },
            { StorageAttr.Numeric, new Type[] { typeof(Decimal), typeof(Double), typeof(Single), typeof(Int64), typeof(Int32), typeof(Int16), typeof(Byte) } },
            { StorageAttr.Boolean, new Type[] { typeof(Boolean) } },
            { StorageAttr.Date, new Type[] { typeof(DateTime) } },
            { StorageAttr.Time, new Type[] { typeof(DateTime), typeof(TimeSpan) } },
            { StorageAttr.Blob, new Type[] { typeof(Byte[]) } },
        };

        internal StorageAttr StorageAttr { get; private set; }

        internal SimpleMagicType(StorageAttr storageAttr, bool byRef)
            : base(byRef)
        {
            StorageAttr = storageAttr;
        }

        internal Type[] DotNetTypes
        {
            get
            {
                Type[] types;
                // BlobVector and BlobDotNet have no table entry and get an empty array, so rankOf
                // gives -1 for them.
                return dotNetTypes.TryGetValue(StorageAttr, out types) ? types : new Type[0];
            }
        }

        /// <summary>
        /// the place of type in this kind's table, -1 when it is not there
        /// </summary>
        internal int rankOf(Type type)
        {
            return Array.IndexOf(DotNetTypes, type);
        }

        internal override bool isAssignableFrom(MagicType source, bool isExplicit, out int matchRank)
        {
            // The same kind ranks 0, and Alpha with Unicode ranks 1 in either direction. Any other
            // pair stays -1, so Date and Time do not mix even though both hold DateTime. A .NET
            // source ranks by its table index, such as Char into Alpha at 1, and a vector source
            // stays -1. isExplicit does not change the outcome here.
            matchRank = -1;
            if (source is SimpleMagicType)
            {
                StorageAttr sourceAttr = ((SimpleMagicType)source).StorageAttr;
                if (sourceAttr == StorageAttr)
                    matchRank = 0;
                else if (isAlpha(sourceAttr) && isAlpha(StorageAttr))
                    matchRank = 1;
            }
            else if (source is DotNetType)
                matchRank = rankOf(((DotNetType)source).Type);

            return matchRank >= 0;
        }

        private static bool isAlpha(StorageAttr storageAttr)
        {
            return storageAttr == StorageAttr.Alpha || storageAttr == StorageAttr.Unicode;
        }
    }

    internal class VectorType : MagicType
    {
        internal int Rank { get; private set; }
        internal MagicType Element { get; private set; }

        internal VectorType(int rank, MagicType element, bool byRef)
            : base(byRef)
        {
            Rank = rank;
            Element = element;
        }

        internal override bool isAssignableFrom(MagicType source, bool isExplicit, out int matchRank)
        {
            // A vector or .NET array source is matched element by element, with the array's
            // element type taken as not by reference. Rank is not compared, and any other source
            // fails.
            matchRank = 0;
            if (source is VectorType)
                return Element.isAssignableFrom(((VectorType)source).Element, isExplicit, out matchRank);

            if (source is DotNetType && ((DotNetType)source).Type.IsArray)
                return Element.isAssignableFrom(new DotNetType(((DotNetType)source).Type.GetElementType(), false), isExplicit, out matchRank);

            return false;
        }
    }
}
