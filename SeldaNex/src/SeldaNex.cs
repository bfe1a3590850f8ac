/*
 * Exposes a reflection-based browsing service over a set of loaded .NET assemblies and answers
 * each request as an XML reply string. Loaded assemblies are kept in a dictionary by simple name.
 * Their public non-generic, non-delegate types are indexed with their namespaces in a tree, and
 * lookups reach that tree by hashing full names. The constructor loads mscorlib first and routes
 * assembly resolution to that dictionary. Requests for member lists, signatures, member details,
 * designer-browsable properties and type assignability all start by finding a type in the tree,
 * then reflect over it, with overloads picked by per-argument match ranks. Source code can also be
 * compiled against every loaded assembly, returning the produced image as base64.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

using System.Reflection;
using System.GACManagedAccess;

using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.IO;

namespace SeldaNex
{
    /// <summary>
    /// Each public interface method wraps one private worker. The workers throw DotNetException for
    /// expected failures, and the wrappers turn any exception into the reply's result.
    /// </summary>
    public class SeldaNex : IDotNetServices
    {
        /// <summary>
        /// Base type of delegate types; addAssemblyToTree uses it to keep delegate types out of the
        /// tree.
        /// </summary>
        private static readonly Type delegateType = typeof(System.MulticastDelegate);

        /// <summary>
        /// Holds the namespace and type nodes of all loaded assemblies. Nodes are found by the hash
        /// code of a full name, and element 0 of a node's data collection is used as its
        /// properties.
        /// </summary>
        private TypesTree typesTree = new TypesTree();
        /// <summary>
        /// Keyed by simple assembly name, so only one assembly per simple name can be loaded.
        /// LoadAssembly reports ALREADY_LOADED for a second one, and the resolve handler answers
        /// from this map.
        /// </summary>
        private Dictionary<string, AssemblyProperty> assemblies = new Dictionary<string, AssemblyProperty>();
        /// <summary>
        /// True when CSharpCodeProvider has more than one constructor, meaning the overload taking
        /// provider options exists; doCompileCode then requests a compiler version through it.
        /// </summary>
        private readonly bool isAdvancedProvider = typeof(CSharpCodeProvider).GetConstructors().Length > 1;

        public SeldaNex() 
        {
            // Windows Forms throws if this is called after the first window was created. That
            // failure, or any other, is ignored so construction continues.
            try
            {
                Application.SetCompatibleTextRenderingDefault(false);
            }
            catch (Exception e)
            {

            }
            // mscorlib is added before any other assembly, so its namespaces and types are in the
            // tree first. Both steps share this try, so the resolve handler is hooked only when
            // that load succeeds.
            try
            {
                Assembly corlib = Assembly.Load("mscorlib", null);
                addAssembly(corlib);

                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            }
            catch(Exception e)
            {
                Log.LogError("mscorlib load failed: " + e.Message);
            }
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // A simple name such as "System" has no comma and is taken whole.
            int comma = args.Name.IndexOf(',');
            string name = comma == -1 ? args.Name : args.Name.Substring(0, comma);

            AssemblyProperty assemblyProperty;
            if(assemblies.TryGetValue(name, out assemblyProperty))
                return assemblyProperty.Assembly;

            return null;
        }

        #region IDotNetServices Members

        

        /// <summary>
        /// Lists the assemblies of the global assembly cache. Like the other interface methods, it
        /// fills a Reply and lets SetError turn any exception into the reply's result. It then
        /// serializes the reply with the given data type and root element name, logging entry and
        /// the returned XML.
        /// </summary>
        public string AssembliesList()
        {
            Log.EnterMethod("AssembliesList");
            Reply retVal = new Reply();
            try
            {
                retVal.data = GetAssemblies();
            }
            catch (Exception e)
            {
                SetError(e, retVal);
            }

            string xml = XMLUtils.SerializeReply(retVal, typeof(List<AssemblyDetails>), "AssembliesList");
            Log.LeaveMethod(xml);
            return xml;
        }

        /// <summary>
        /// sync is only passed to the log. If the inner LoadAssembly throws, the fresh reply
        /// carries the error and no data. On success the reply it returned, possibly marked
        /// ALREADY_LOADED, is serialized.
        /// </summary>
        public string LoadAssembly(string path, bool sync)
        {
            Log.EnterMethod("LoadAssembly", path, sync);
            Reply retVal = new Reply();
            try
            {
                retVal = LoadAssembly(path);
            }
            catch(Exception e)
            {
                SetError(e, retVal);
            }

            string xml = XMLUtils.SerializeReply(retVal, typeof(AssemblyBasicProperties), "AssemblyName");
            Log.LeaveMethod(xml);
            return xml;

        }

        /// <summary>
        /// Reads only the manifest name from the file. Any exception, such as a missing file or a
        /// file that is not an assembly, yields false.
        /// </summary>
        public bool IsValidAssembly(string path)
        {
            AssemblyName retVal = null;
            try
            {
                retVal = AssemblyName.GetAssemblyName(path);
            }
            catch
            {
            }

            return retVal != null;
        }

        /// <summary>
        /// name is the simple assembly name used as the dictionary key. Only this service forgets
        /// the assembly and its tree nodes; the runtime keeps the assembly itself loaded in the
        /// application domain.
        /// </summary>
        public string UnLoadAssembly(string name)
        {
            Log.EnterMethod("UnLoadAssembly", name);
            Reply retVal = new Reply();
            try
            {
                doUnloadAssembly(name);
            }
            catch (Exception e)
            {
                SetError(e, retVal);
            }

            string xml = XMLUtils.SerializeReply(retVal, null, "");
            Log.LeaveMethod(xml);
            return xml;

        }

        /// <summary>
        /// filter is a bit mask of ElementTypes values; wait is not used by the lookup.
        /// </summary>
        public string GetTypesList(string typeName, int filter, bool isStatic, bool wait)
        {
            Log.EnterMethod("GetTypesList", typeName, filter, isStatic, wait);
            Reply retVal = new Reply();
            try
            {
                retVal.data = GetTypesList(typeName, filter, isStatic);
            }
            catch (Exception e)
            {
                SetError(e, retVal);
            }

            string xml = XMLUtils.SerializeReply(retVal, typeof(List<ElementInfo>), "ElementInfoList");
            Log.LeaveMethod(xml);
            return xml;
        }


        /// <summary>
        /// Reports culture, title, runtime version, identity, version and strong-name state of a
        /// loaded assembly. An unknown name gives ASSEMBLY_NOT_FOUND.
        /// </summary>
        public string AssemblyProperties(string name)
        {
            Log.EnterMethod("AssemblyProperties", name);
            Reply retVal = new Reply();
            try
            {
                retVal.data = getAssemblyProperties(name);
            }
            catch (Exception e)
            {
                SetError(e, retVal);
            }

            string xml = XMLUtils.SerializeReply(retVal, typeof(AssemblyProperties), "AssemblyProperties");
            Log.LeaveMethod(xml);
            return xml;
        }



        /// <summary>
        /// A non-empty signature is an XML ParametersSiganture that selects an overload or
        /// constructor. name may be empty to describe typeName itself.
        /// </summary>
        public string GetTypeDescription(string typeName, string name, string signature)
        {
            Log.EnterMethod("GetTypeDescription", typeName, name, signature);
            Reply retVal = new Reply();
            try
            {
                retVal.data = GetDetailedInfo(typeName, name, signature);
            }
            catch (Exception e)
            {
                SetError(e, retVal);
            }

            string xml = XMLUtils.SerializeReply(retVal, typeof(ElementDetailedInfo), "ElementDetailedInfo");
            Log.LeaveMethod(xml);
            return xml;
        }

        /// <summary>
        /// elementType is cast straight to ElementTypes, and only Constructor, Event, Method and
        /// Property produce signatures. wait is not used.
        /// </summary>
        public string GetSignature(string typeName, string name, int elementType, bool isStatic, bool wait)
        {
            ElementTypes type = (ElementTypes)elementType;
            Log.EnterMethod("GetSignature", typeName, name, type, isStatic);
            Reply retVal = new Reply();
            try
            {
                retVal.data = GetSignature(typeName, name, type, isStatic);
            }
            catch (Exception e)
            {
                SetError(e, retVal);
            }

            string xml = XMLUtils.SerializeReply(retVal, typeof(List<Signature>), "Signatures");
            Log.LeaveMethod(xml);
            return xml;
        }

        /// <summary>
        /// Lists the designer-browsable properties of a type with their categories, and their
        /// current values when an instance can be created.
        /// </summary>
        public string GetBrowsableProperties(string typeName)
        {
            Log.EnterMethod("GetBrowsableProperties", typeName);
            Reply retVal = new Reply();
            try
            {
                retVal.data = BrowsableProperties(typeName);
            }
            catch (Exception e)
            {
                SetError(e, retVal);
            }

            string xml = XMLUtils.SerializeReply(retVal, typeof(BrowsableData), "BrowsableData");
            Log.LeaveMethod(xml);
            return xml;
        }

        /// <summary>
        /// Both arguments are XML MagicTypeDesciption documents. The reply tells whether a value of
        /// the second type can be assigned to the first; isExplicit is passed through to
        /// MagicType.isAssignableFrom.
        /// </summary>
        public string IsAssignableFrom(string typeName1xml, string typeName2xml, bool isExplicit)
        {
            Log.EnterMethod("IsAssignableFrom", typeName1xml, typeName2xml);
            Reply retVal = new Reply();
            try
            {
                retVal.data = checkIfAssignableFrom(typeName1xml, typeName2xml, isExplicit);
            }
            catch (Exception e)
            {
                SetError(e, retVal);
            }

            string xml = XMLUtils.SerializeReply(retVal, typeof(Nullable<bool>), "IsAssignableFrom");
            Log.LeaveMethod(xml);
            return xml;
        }

        /// <summary>
        /// With checkOnly the reply data is null and only errors matter; otherwise the data is the
        /// compiled image in base64. Compiler errors arrive as a COMPILE_ERROR result listing each
        /// message.
        /// </summary>
        public string CompileCode(string code, bool checkOnly)
        {
            Log.EnterMethod("ComplileCode", checkOnly);
            Reply retVal = new Reply();
            try
            {
                retVal.data = doCompileCode(code, checkOnly);
            }
            catch (Exception e)
            {
                SetError(e, retVal);
            }

            string xml = XMLUtils.SerializeReply(retVal, typeof(string), "CompiledCode");
            Log.LeaveMethod(xml);
            return xml;
        }


        #endregion

        /// <summary>
        /// Returns the whole types tree as XML, as the tree itself produces it.
        /// </summary>
        public string getTreeXML()
        {
            return typesTree.getTypesTreeXML();
        }






        #region utilities

        /// <summary>
        /// A DotNetException carries a prepared Result that replaces the reply's result whole. Any
        /// other exception is reported as EXCEPTION with its message, written into the reply's
        /// existing result object.
        /// </summary>
        private static void SetError(Exception e, Reply reply)
        {
            if (e is DotNetException)
            {
                Result result = ((DotNetException)e).Result;

                Log.LogError(result.code + " " + result.description);

                reply.result = result;
            }
            else
            {
                Log.LogError(e.Message);
                reply.result.code = ResultCode.EXCEPTION;
                reply.result.description = e.Message;
            }
        }

        /// <summary>
        /// Walks the global assembly cache enumerator until GetNextAssembly returns null,
        /// converting each display name. The list is sorted by AssemblyDetails' own ordering.
        /// </summary>
        private List<AssemblyDetails> GetAssemblies()
        {
            List<AssemblyDetails> retVal = new List<AssemblyDetails>();
            AssemblyCacheEnum myEnumerator = new AssemblyCacheEnum(null);
            string assemblyName = myEnumerator.GetNextAssembly();
            while (assemblyName != null)
            {
                AssemblyDetails details = DisplayName2AssemblyDetails(assemblyName);
                retVal.Add(details);
                assemblyName = myEnumerator.GetNextAssembly();
            }
            retVal.Sort();
            return retVal;
        }

        private static AssemblyDetails DisplayName2AssemblyDetails(string name)
        {
            //nunit.framework, Version=2.2.8.0, Culture=neutral, PublicKeyToken=96d09a1eb7f44a77

            string[] components = name.Split(new char[] { ',' });

            Debug.Assert(components.Length > 3);

            AssemblyDetails assemblyDetails = new AssemblyDetails();
            assemblyDetails.name = components[0];   //assembly name


            // Only a "key=value" pair is accepted. The key must equal " Version" exactly, with the
            // leading space the comma split leaves; any other key leaves version unset.
            string[] keyValue = components[1].Split(new char[] {'='});
            if (keyValue.Length == 2)
            {
                if (keyValue[0].Equals(" Version"))
                    assemblyDetails.version = keyValue[1];
            }

            // The cache is queried with the full display name, not only the simple name.
            assemblyDetails.path = AssemblyCache.QueryAssemblyInfo(name);//display name
            return assemblyDetails;
        }

        #endregion

        #region AssemblyProperties

        /// <summary>
        /// Reads the identity from the file's manifest and loads the assembly by that identity. A
        /// failure in either step is rethrown as LOAD_FAILED with the original message.
        /// </summary>
        public Reply LoadAssembly(String path)
        {
            Assembly assembly = null;
            AssemblyName an = null;

            Reply retVal = new Reply();
            try
            {
                an = AssemblyName.GetAssemblyName(path);
                assembly = Assembly.Load(an);
            }
            catch (Exception e)
            {
                throw new DotNetException(new Result(ResultCode.LOAD_FAILED, e.Message));
            }
            // An assembly with a simple name already present is not added: the first one stays in
            // the tree and the reply is marked ALREADY_LOADED. The data still describes the
            // identity read from path.
            if(assemblies.ContainsKey(an.Name))
                retVal.result = new Result(ResultCode.ALREADY_LOADED);
            else
                addAssembly(assembly);

            Debug.Assert(assembly != null);
            retVal.data = new AssemblyBasicProperties(an);
            return retVal;
        }

        /// <summary>
        /// The entry goes into the dictionary before the tree is filled, so removeAssembly can undo
        /// both if filling fails. It drops the nodes registered so far and the dictionary entry,
        /// and the caller sees LOAD_FAILED. A simple name already present makes Dictionary.Add
        /// throw before anything else happens.
        /// </summary>
        private void addAssembly(Assembly assembly)
        {
            AssemblyName an = assembly.GetName();

            AssemblyProperty assemblyProperty = new AssemblyProperty(assembly, an);
            assemblies.Add(an.Name, assemblyProperty);
            try
            {
                addAssemblyToTree(assemblyProperty);
            }
            catch(Exception e)
            {
                removeAssembly(assemblyProperty);

                throw new DotNetException(new Result(ResultCode.LOAD_FAILED, e.Message));
            }         
        }

        /// <summary>
        /// Only public types are taken, and generic and delegate types are skipped. Each type's
        /// namespace is added before the type itself, so the type's parent node exists; a type in
        /// the global namespace gets the namespace "".
        /// </summary>
        private void addAssemblyToTree(AssemblyProperty assemblyProperty)
        {
            Type[] types = assemblyProperty.Assembly.GetExportedTypes();
            foreach (Type type in types)
            {
                if (!type.IsGenericType &&
                    (type.IsClass || type.IsInterface || type.IsEnum || type.IsValueType) &&
                    !type.IsSubclassOf(delegateType))
                {
                    NamespaceProperties nsp = new NamespaceProperties(type.Namespace == null ? "" : type.Namespace, assemblyProperty);
                    addObjectProperties(nsp);
                    
                    TypeProperties tp = new TypeProperties(type.FullName, assemblyProperty, type, type.Name);
                    addObjectProperties(tp);
                }
            }
        }

     

        /// <summary>
        /// Finds the parent node through the hash of ParentFullName. A type's parent is expected to
        /// be present, since addAssemblyToTree adds the namespace first. A namespace whose parent
        /// is missing gets that parent created by a recursive call, so ancestors are added before
        /// descendants. Every new node is also registered with its assembly, which lets
        /// removeAllNodes drop them on unload.
        /// </summary>
        private Node<ObjectPropertiesCollection> addObjectProperties(ObjectProperties op)
        {
            Node<ObjectPropertiesCollection> parentNode = typesTree.GetNode(op.ParentFullName.GetHashCode());
            if (op is TypeProperties)
                Debug.Assert(parentNode != null);

            if (parentNode == null)
            {
                NamespaceProperties nsp = new NamespaceProperties(op.ParentFullName, op.AssemblyProperty);
                parentNode = addObjectProperties(nsp);
            }

            Node<ObjectPropertiesCollection> node = typesTree.Add(parentNode, op);
            op.AssemblyProperty.addNode(node);

            return node;

        }


        /// <summary>
        /// Throws ASSEMBLY_NOT_FOUND for a simple name that is not loaded.
        /// </summary>
        private void doUnloadAssembly(String name)
        {
            AssemblyProperty ap = null;
            if (!assemblies.TryGetValue(name, out ap))
                throw new DotNetException(new Result(ResultCode.ASSEMBLY_NOT_FOUND));

            removeAssembly(ap);
        }

        /// <summary>
        /// Tree nodes are removed first, then the dictionary entry keyed by the simple name.
        /// </summary>
        private void removeAssembly(AssemblyProperty assemblyProperty)
        {
            assemblyProperty.removeAllNodes();
            assemblies.Remove(assemblyProperty.AssemblyName.Name);
        }

        private AssemblyProperties getAssemblyProperties(string name)
        {
            AssemblyProperty ap = null;
            if (!assemblies.TryGetValue(name, out ap))
                throw new DotNetException(new Result(ResultCode.ASSEMBLY_NOT_FOUND));

            AssemblyProperties retVal = new AssemblyProperties();
            Assembly assembly = ap.Assembly;

            // A missing culture attribute is reported as the empty string, and a missing title
            // leaves description unset.
            object[] arr = assembly.GetCustomAttributes(typeof(AssemblyCultureAttribute), false);
            if (arr.Length > 0)
                retVal.culture = ((AssemblyCultureAttribute)arr[0]).Culture;
            else
                retVal.culture = "";

            arr = assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
            if (arr.Length > 0)
                retVal.description = ((AssemblyTitleAttribute)arr[0]).Title;  //retVal.description is displayed in assembly property window

            retVal.runtimeVersion = assembly.ImageRuntimeVersion;

            AssemblyName an = ap.AssemblyName;
            retVal.identity = an.Name;
            retVal.version = an.Version.ToString();
            // A strong name is assumed when the assembly name carries a non-empty public key;
            // GetPublicKey gives null or an empty array when there is none.
            retVal.strongName = (an.GetPublicKey() != null && an.GetPublicKey().Length > 0);

            return retVal;
        }


        #endregion

    #region Tooltip

        /// <summary>
        /// True when any bit of flag is set in filter. For a combined flag such as
        /// TypeInfo|NestedType|Namespace, one matching bit is enough.
        /// </summary>
        private static bool FlagIsOn(long filter, ElementTypes flag)
        {
            return ((filter & (int)flag) != 0);
        }

        /// <summary>
        /// Collects the children of a type or namespace, keyed by name so the first entry for a
        /// name wins. Tree children (namespaces, types, nested types) are added before reflected
        /// members, and overloads of one method collapse to a single entry. The list is sorted by
        /// name, ignoring case. An unknown name throws TYPE_NOT_FOUND.
        /// </summary>
        private List<ElementInfo> GetTypesList(string typeName, long filter, bool isStatic)
        {
            Node<ObjectPropertiesCollection> parentNode = null;
            Dictionary<string, ElementInfo> dictionary = new Dictionary<string, ElementInfo>();

            ObjectProperties op = FindObjectProperties(typeName, out parentNode);
            if (op == null)
                throw new DotNetException(new Result(ResultCode.TYPE_NOT_FOUND));

            if (parentNode != null)
                addElementsFromTree(filter, dictionary, parentNode);

            // Only a type has members; a namespace contributes tree children alone.
            if (op is TypeProperties)
                addElementsFromType(filter, isStatic, dictionary, ((TypeProperties)op).Type);

            List<ElementInfo> retVal = new List<ElementInfo>(dictionary.Values);

            retVal.Sort(delegate(ElementInfo elementInfo1, ElementInfo elementInfo2)
            {
                return String.Compare(elementInfo1.name, elementInfo2.name, true);
            });
            return retVal;
        }

        private ObjectProperties FindObjectProperties(string typename)
        {
            Node<ObjectPropertiesCollection> parentNode = null;

            return FindObjectProperties(typename, out parentNode);
        }
        
        /// <summary>
        /// Looks the name up in the tree by its hash code and, on a hit, returns element 0 of the
        /// node's collection. Otherwise a name containing '[' is treated as an array: for
        /// "System.Int32[]" the part before '[' finds the element type's node, and the array type
        /// is taken from the element type's assembly. In that case node points at the element
        /// type's node, not null, while the returned properties describe the array type.
        /// </summary>
        private ObjectProperties FindObjectProperties(string typename, out Node<ObjectPropertiesCollection> node)
        {
            ObjectProperties retVal = null;

            node = typesTree.GetNode(typename.GetHashCode());
            if (node != null)
                retVal = node.Data[0];
            else
            {
                //could be an array
                string[] names = typename.Split(new char[] { '[' });
                if (names.Length > 1)   //is array
                {
                    node = typesTree.GetNode(names[0].GetHashCode());
                    if (node != null)
                    {
                        // The array is built only when the element's node is valid and holds a
                        // type rather than a namespace; otherwise null is returned.
                        if (node.Data.isValid && node.Data[0] is TypeProperties)
                        {
                            Assembly assembly = node.Data[0].AssemblyProperty.Assembly;
                            Type nt = assembly.GetType(typename);

                            retVal = new TypeProperties(nt.FullName, node.Data[0].AssemblyProperty, 
                                                        nt, nt.Name);
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Adds events, fields, methods and properties as the filter asks, taking public static or
        /// public instance members by isStatic.
        /// </summary>
        private static void addElementsFromType(long filter, bool isStatic,
                                        Dictionary<string, ElementInfo> dictionary, Type type)
        {
            BindingFlags bflags = getBindingFlags(isStatic);

            if (FlagIsOn(filter, ElementTypes.Event))
                addToList(dictionary, type.GetEvents(bflags));

            if (FlagIsOn(filter, ElementTypes.Field))
                addToList(dictionary, type.GetFields(bflags));

            if (FlagIsOn(filter, ElementTypes.Method))
                addToList(dictionary, type.GetMethods(bflags));

            if (FlagIsOn(filter, ElementTypes.Property))
                addToList(dictionary, type.GetProperties(bflags));
        }

        /// <summary>
        /// Static lookups add FlattenHierarchy so public static members of base types are listed
        /// too. Public instance members of base types are returned without it.
        /// </summary>
        internal static BindingFlags getBindingFlags(bool isStatic)
        {
            BindingFlags bflags = BindingFlags.Default;
            if (isStatic)
                bflags = BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;
            else
                bflags = BindingFlags.Instance | BindingFlags.Public;

            return bflags;
        }

        /// <summary>
        /// A member counts as static when its reflected type has any public static member of the
        /// same name, own or inherited. So an instance overload sharing its name with a static one
        /// also counts. A null ReflectedType gives false.
        /// </summary>
        internal static bool isMemeberStatic(MemberInfo member)
        {
            bool retVal = false;

            if (member.ReflectedType != null)
                retVal = member.ReflectedType.GetMember(member.Name, getBindingFlags(true)).Length > 0;

            return retVal;
        }

        /// <summary>
        /// The outer test skips the tree when no type-like kind is requested. Each child is then
        /// checked against the filter with its own element type.
        /// </summary>
        private static void addElementsFromTree(long filter,
                                        Dictionary<string, ElementInfo> dictionary,
                                        Node<ObjectPropertiesCollection> node)
        {
            if (FlagIsOn(filter, ElementTypes.TypeInfo | ElementTypes.NestedType | ElementTypes.Namespace))
            {
                List<ObjectPropertiesCollection> list = node.GetChildrenData();
                foreach (ObjectPropertiesCollection opc in list)
                {
                    ObjectProperties op = opc[0];

                    if (FlagIsOn(filter, op.ElementType))
                        if (!dictionary.ContainsKey(op.Name))
                            dictionary.Add(op.Name, op.ToElementInfo());
                }
            }
        }

        /// <summary>
        /// isSupported is called with forList false, so indexer properties are kept. A null array
        /// adds nothing.
        /// </summary>
        private static void addToList(Dictionary<string, ElementInfo> dictionary, MemberInfo[] memberInfolist)
        {
            if (memberInfolist != null)
            {
                foreach (MemberInfo memberInfo in memberInfolist)        //for all we want
                    if (isSupported(memberInfo, false))
                        if (!dictionary.ContainsKey(memberInfo.Name))
                            dictionary.Add(memberInfo.Name, new ElementInfo(memberInfo));
            }
        }


        /// <summary>
        /// Decides which reflected members are offered. Special-name members such as accessors and
        /// operators are dropped, as are generic methods and, unless forList, generic constructors.
        /// Array types also lose their runtime Get, Set and Address methods, and forList drops
        /// indexers. Other member kinds reach the assert and are still accepted.
        /// </summary>
        private static bool isSupported(MemberInfo memberInfo, bool forList)
        {
            switch (memberInfo.MemberType)
            {
                case MemberTypes.Constructor:
                    if (!forList)
                    {
                        ConstructorInfo ci = (ConstructorInfo)memberInfo;
                        if (ci.ContainsGenericParameters || ci.IsGenericMethod)
                            return false;
                    }
                    break;

                case MemberTypes.Event:
                    if (((EventInfo)memberInfo).IsSpecialName)
                        return false;
                    break;

                case MemberTypes.Field:
                    if (((FieldInfo)memberInfo).IsSpecialName)
                        return false;
                    break;

                case MemberTypes.Method:
                    MethodInfo mi = (MethodInfo)memberInfo;
                    if (mi.IsSpecialName || mi.ContainsGenericParameters || mi.IsGenericMethod)
                        return false;

                    if (mi.ReflectedType.IsArray)
                    {
                        if (mi.Name.Equals("Get") || mi.Name.Equals("Set") || mi.Name.Equals("Address"))
                            return false;
                    }

                    break;

                case MemberTypes.Property:
                    PropertyInfo pi = (PropertyInfo)memberInfo;

                    if (pi.IsSpecialName)
                        return false;

                    //indexers are not listed
                    if (forList && pi.GetIndexParameters().Length != 0)
                            return false;

                    break;

                default:
                    Debug.Assert(false);
                    break;
            }
            return true;
        }


        /// <summary>
        /// Resolves typeName, then name inside it, in this order: a nested namespace or type found
        /// in the tree, then the type or namespace itself when name is empty, then the type's
        /// members. A signature marks a call: on a type it selects a constructor, on a member an
        /// overload. An empty signature string leaves inParams null, while a signature with an
        /// empty list stands for a call with no arguments.
        /// </summary>
        private ElementDetailedInfo GetDetailedInfo(string typeName, string name, string signature )
        {
            Node<ObjectPropertiesCollection> parentNode = null;
            ObjectProperties op = FindObjectProperties(typeName, out parentNode);
            if (op == null)
                throw new DotNetException(new Result(ResultCode.TYPE_NOT_FOUND));

            ElementDetailedInfo detailedInfo = null;
            ParametersSiganture inParams = null;
            if (!string.IsNullOrEmpty(signature))
                inParams = (ParametersSiganture)XMLUtils.Deserialze(signature, typeof(ParametersSiganture));


            if (parentNode != null)
            {
                // An invalid node is reported as AMBIGIOUS_TYPE; the tree decides what makes a
                // node invalid.
                if (!typesTree.isValid(parentNode))
                    throw new DotNetException(new Result(ResultCode.AMBIGIOUS_TYPE, parentNode.Data + " is ambiguous"));

                ObjectProperties childOp = lookInTree(parentNode, name);
                if (childOp != null)
                    detailedInfo = GetTypeInfoOrConstructorInfo(childOp, inParams);
                else
                {
                    if (string.IsNullOrEmpty(name))
                    {
                        detailedInfo = GetTypeInfoOrConstructorInfo(op, inParams);
                    }
                    else if (parentNode.Data[0] is TypeProperties)
                    {
                        // For an array type the parent node is the element type's node, so the
                        // test above passes and members are looked up on the array type held in
                        // op.
                        detailedInfo = lookInTypeMemebers(((TypeProperties)op).Type, name, inParams);
                        if (detailedInfo == null)
                            throw new DotNetException(new Result(ResultCode.MEMBER_NOT_FOUND, typeName + " does not contain definition of " + name));
                    }
                    else
                        throw new DotNetException(new Result(ResultCode.INVALID_TYPE, typeName + " does not contain definition of " + name));
                }
            }
            else
                throw new DotNetException(new Result(ResultCode.TYPE_NOT_FOUND, "Type/Namespace " + typeName + " not found"));

            return detailedInfo;
        }

        /// <summary>
        /// With a signature, the request is a constructor call and is matched against ".ctor", and
        /// a namespace cannot take one. Without a signature, the type or namespace describes
        /// itself.
        /// </summary>
        private ElementDetailedInfo GetTypeInfoOrConstructorInfo(ObjectProperties typeProperties, ParametersSiganture inParams)
        {
            ElementDetailedInfo detailedInfo = null;

            if (inParams != null)
            {
                if (typeProperties is TypeProperties)
                {
                    detailedInfo = lookInTypeMemebers(((TypeProperties)typeProperties).Type, ".ctor", inParams);

                    if (detailedInfo == null)
                        throw new DotNetException(new Result(ResultCode.MEMBER_NOT_FOUND, typeProperties + " does not have a public constructor"));
                }
                else
                    throw new DotNetException(new Result(ResultCode.INVALID_TYPE, typeProperties + " is a namespace and can not have a signature"));
            }
            else
                detailedInfo = typeProperties.ToElementDetailedInfo();

            return detailedInfo;
        }


        /// <summary>
        /// "[]" names element access, which the tree cannot hold. Otherwise a child is tried as
        /// "Parent.name" and then as a nested type "Parent+name", the separator reflection uses in
        /// nested type names.
        /// </summary>
        private ObjectProperties lookInTree(Node<ObjectPropertiesCollection> parentNode, string name)
        {
            ObjectProperties childOp = null;

            if (name != "[]")       //check for indexer
            {
                string fullName = parentNode.Data.FullName + "." + name;
                childOp = FindObjectProperties(fullName);
                if (childOp == null)
                {
                    fullName = parentNode.Data.FullName + "+" + name;
                    childOp = FindObjectProperties(fullName);
                }
            }

            return childOp;
        }

        /// <summary>
        /// "[]" asks for the element type of an array. Any other name is searched among public
        /// static and instance members, inherited ones included. A member found but rejected by
        /// isSupported gives null, which callers turn into MEMBER_NOT_FOUND.
        /// </summary>
        private ElementDetailedInfo lookInTypeMemebers(Type type, string name, ParametersSiganture inParams)
        {
            ElementDetailedInfo childDetailedInfo = null;
            if (name != "[]")  //search for the name in type members
            {
                MemberInfo[] memberInfos = GetPotentialMemeberInfos(type, name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);

                // A constructor request with an empty argument list and no public constructor can
                // still succeed through a synthesized default constructor. memberInfos is empty
                // then, so the matching below is skipped.
                if (name == ".ctor" && memberInfos.Length == 0 && inParams != null && inParams.list.Count == 0)
                    childDetailedInfo = GetDefaultConstructor(name, type);

                if (memberInfos.Length > 0)
                {
                    MemberInfo memberInfo = matchMemeber(memberInfos, inParams);
                    if (isSupported(memberInfo, false))
                    {
                        childDetailedInfo = new ElementDetailedInfo(memberInfo);
                    }
                }
            }
            else if (type.IsArray)
            {
                Type tp = type.GetElementType();
                if (tp == null)
                    throw new DotNetException(new Result(ResultCode.INVALID_TYPE, "Type " + type + " does not have an element type"));

                childDetailedInfo = new ElementDetailedInfo(tp);
            }
            else
                throw new DotNetException(new Result(ResultCode.INVALID_TYPE, "Type " + type + " is not an array"));


            return childDetailedInfo;
        }


        /// <summary>
        /// FlattenHierarchy adds public static members of base types. When several members share
        /// the name, hidden and mixed-kind members are pruned.
        /// </summary>
        internal static MemberInfo[] GetPotentialMemeberInfos(Type type, string name, BindingFlags bflags)
        {
            MemberInfo[] retVal = type.GetMember(name, bflags | BindingFlags.FlattenHierarchy);

            if (retVal.Length > 1)
                retVal = removeOverritenMemebers(type, name, retVal);

            return retVal;
        }

        /// <summary>
        /// Produces a constructor entry only when no ".ctor" exists in non-public visibility either
        /// (the caller already found no public one), so the type lists no instance constructor at
        /// all. Otherwise it returns null.
        /// </summary>
        private ElementDetailedInfo GetDefaultConstructor(string name, Type type)
        {
            MemberInfo[] constructors = type.GetMember(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
            if (constructors.Length > 0)
                return null;

            return new ElementDetailedInfo(name, ElementTypes.Constructor, type.FullName);
        }

        /// <summary>
        /// Treats a property named "Item", the default name of C# indexers, as an indexer. Several
        /// Item overloads make GetProperty throw AmbiguousMatchException, which also means true;
        /// any other exception gives false.
        /// </summary>
        internal static bool HasIndexer(Type type)
        {
            bool retVal = false;
            try
            {
                retVal = type.GetProperty("Item") != null;
            }
            catch (AmbiguousMatchException)
            {
                retVal = true;
            }
            catch
            {}

            return retVal;
        }



        /// <summary>
        /// FindType throws for unknown names and for namespaces. Constructor signatures ignore
        /// name, and any other element type asserts and yields null data.
        /// </summary>
        private List<Signature> GetSignature(string typeName, string name, ElementTypes elementType, bool isStatic)
        {
            Type type = FindType(typeName);
            BindingFlags bflags = getBindingFlags(isStatic);

            switch (elementType)
            {
                case ElementTypes.Constructor:
                    return GetConstructorSignatures(type, bflags);
                case ElementTypes.Event:
                    return GetEventSignatures(type, name, bflags);
                case ElementTypes.Method:
                    return GetMethodsSignatures(type, name, bflags);
                case ElementTypes.Property:
                    return GetPropertySignatures(type, name, bflags);
            }

            Debug.Assert(false);
            return null;
        }

        /// <summary>
        /// Unlike FindObjectProperties, this accepts only a type: unknown names give TYPE_NOT_FOUND
        /// and namespaces give INVALID_TYPE.
        /// </summary>
        private Type FindType(string typeName)    //type or namespace
        {
            ObjectProperties op = FindObjectProperties(typeName);
            if (op == null)
                throw new DotNetException(new Result(ResultCode.TYPE_NOT_FOUND, typeName + " is not found"));

            if (!(op is TypeProperties))
                throw new DotNetException(new Result(ResultCode.INVALID_TYPE, op + " is not a type"));

            return ((TypeProperties)op).Type;
        }

        /// <summary>
        /// One Signature per overload that isSupported accepts, with its parameters and return
        /// type. Same-named members that are not methods are skipped.
        /// </summary>
        private List<Signature> GetMethodsSignatures(Type type, string name, BindingFlags bindingFlags)
        {
            List<Signature> retVal = new List<Signature>();
            MemberInfo[] memberInfos = GetPotentialMemeberInfos(type, name, bindingFlags);
            foreach (MemberInfo memberInfo in memberInfos)
            {
                MethodInfo methodInfo = memberInfo as MethodInfo;
                if (methodInfo != null)
                {
                    if(isSupported(methodInfo, false))
                    {
                        Signature signature = new Signature(name);
                        signature.addParameters(methodInfo.GetParameters());
                        signature.Retval = new RetVal(methodInfo.ReturnParameter.ParameterType);
                        retVal.Add(signature);
                    }
                }
            }

            return retVal;
        }


        /// <summary>
        /// Indexers contribute their index parameters. A plain property yields a signature with no
        /// parameters, with its property type as the return value.
        /// </summary>
        private List<Signature> GetPropertySignatures(Type type, string name, BindingFlags bindingFlags)
        {
            List<Signature> retVal = new List<Signature>();
            MemberInfo[] memberInfos = GetPotentialMemeberInfos(type, name, bindingFlags);
            foreach (MemberInfo memberInfo in memberInfos)
            {
                PropertyInfo propertyInfo = memberInfo as PropertyInfo;
                if (propertyInfo != null)
                {
                    Signature signature = new Signature(name);
                    signature.addParameters(propertyInfo.GetIndexParameters());
                    signature.Retval = new RetVal(propertyInfo.PropertyType);
                    retVal.Add(signature);
                }
            }
            return retVal;
        }


        /// <summary>
        /// Each entry takes the constructor's own name, and the constructed type stands as its
        /// return value.
        /// </summary>
        private List<Signature> GetConstructorSignatures(Type type, BindingFlags bindingFlags)
        {
            List<Signature> retVal = new List<Signature>();
            ConstructorInfo[] constructorInfos = type.GetConstructors(bindingFlags);
            foreach (ConstructorInfo constructorInfo in constructorInfos)
            {
                Signature signature = new Signature(constructorInfo.Name);
                signature.addParameters(constructorInfo.GetParameters());
                signature.Retval = new RetVal(constructorInfo.ReflectedType);
                retVal.Add(signature);
            }

            return retVal;
        }


        /// <summary>
        /// An event has one signature: the parameters of its handler delegate and no return value.
        /// Its description comes from the component model's event descriptor, which reflects
        /// attributes such as DescriptionAttribute. It stays unset when no descriptor matches.
        /// </summary>
        private List<Signature> GetEventSignatures(Type type, string name, BindingFlags bindingFlags)
        {
            List<Signature> retVal = new List<Signature>();
            EventInfo eventInfo = type.GetEvent(name, bindingFlags);
            if (eventInfo != null)
            {
                Signature signature = new Signature(name);
                signature.addParameters(GetEventParameterTypes(eventInfo));
                signature.Retval = null;
                retVal.Add(signature);

                //get description

                EventDescriptorCollection eventDescriptorCollection =  TypeDescriptor.GetEvents(type);
                EventDescriptor eventDescriptor = eventDescriptorCollection.Find(name, false);
                if(eventDescriptor != null)
                    signature.Desciption = eventDescriptor.Description;
            }

            return retVal;
        }

        /// <summary>
        /// Delegate types derive directly from MulticastDelegate, and their Invoke method carries
        /// the handler's parameters; for EventHandler these are object sender and EventArgs e. A
        /// handler type failing either test throws MEMBER_NOT_FOUND.
        /// </summary>
        private static ParameterInfo[] GetEventParameterTypes(EventInfo eventsInfo)
        {
            Type theType = eventsInfo.EventHandlerType;

            if (theType.BaseType != typeof(System.MulticastDelegate))
                throw new DotNetException(new Result(ResultCode.MEMBER_NOT_FOUND, eventsInfo.Name + "is not a delegate."));

            MethodInfo mi = theType.GetMethod("Invoke");
            if (mi == null)
                throw new DotNetException(new Result(ResultCode.MEMBER_NOT_FOUND, eventsInfo.Name + "is not a delegate."));

            return mi.GetParameters();
        }


        /// <summary>
        /// Turns nested-type separators into dots and cuts a by-reference marker and what follows,
        /// so "Outer+Inner&amp;" becomes "Outer.Inner". The index of '&amp;' comes from the
        /// original string and still fits, since Replace keeps the length. null gives null.
        /// </summary>
        internal static string FullName2DisplayName(string fullName)
        {
            string retVal = null;
            if (fullName != null)
            {
                retVal = fullName.Replace('+', '.');

                int deriefIndex = fullName.IndexOf('&');
                if(deriefIndex != -1)
                    retVal = retVal.Remove(deriefIndex);
            }
            return retVal;
        }


        /// <summary>
        /// Case-insensitive comparison of display names, used to sort the browsable property list.
        /// </summary>
        internal static int CompareByName(BrowsableProperty property1, BrowsableProperty property2)
        {
            return String.Compare(property1.displayName, property2.displayName, true);
        }

        /// <summary>
        /// Lower bound of generated property ids, applied by GetPropertyId.
        /// </summary>
        const int GENERIC_PROPERTY_BASE_ID = 10000;

        /// <summary>
        /// Builds the browsable property list and its categories. Each property goes into the flat
        /// list and into the category its descriptor names, with a null category filed under "".
        /// The flat list is sorted by display name before duplicate ids are resolved, so on a clash
        /// the property that sorts first keeps its id.
        /// </summary>
        private BrowsableData BrowsableProperties(string typeName)
        {
            List<BrowsableProperty> propertyList = new List<BrowsableProperty>();
            Dictionary<string, Category> categoryHash = new Dictionary<string, Category>();

            Type type = FindType(typeName);

            if (type != null)
            {
                // A live instance supplies current values to each BrowsableProperty.
                // CreateInstance returns null if the name is not found in that assembly. An
                // abstract type, or one with no public parameterless constructor, has no instance
                // either, and its properties are listed without values.
                object instance = null;
                try
                {
                    instance = type.Assembly.CreateInstance(typeName); //VS587 SVN4947 In case you are creating a instance of a generic type you should pass an concrete(closed) type to the method
                }
                catch (MemberAccessException)
                {
                }

                // TypeDescriptor is used instead of plain reflection, so descriptors carry
                // component-model attributes such as Browsable and Category.
                PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(type);
                foreach (PropertyDescriptor prop in descriptors)
                {
                    if (!ShouldBeDisplayed(prop))
                        continue;

                    Category category = null;
                    BrowsableProperty browsableProperty = new BrowsableProperty(prop, instance);

                    propertyList.Add(browsableProperty);

                    string name = prop.Category;
                    if (name == null)
                        name = "";

                    // Categories are created on first use, keyed by exact name.
                    if (!categoryHash.TryGetValue(name, out category))
                    {
                        category = new Category(name);
                        categoryHash.Add(name, category);
                    }
                    category.Add(browsableProperty);
                }

                propertyList.Sort(CompareByName);
            }

            fixDoubleIds(propertyList);

            BrowsableData browsableData = new BrowsableData();
            browsableData.BrowsablePropertiesList = propertyList;
            browsableData.CategoriesList = GetCategories(categoryHash);
            return browsableData;
        }

        /// <summary>
        /// Properties named Location, Size, TabIndex, TabStop, Enabled and Visible are always
        /// hidden, matched by exact name. Others are shown when their descriptor is browsable.
        /// </summary>
        private bool ShouldBeDisplayed(PropertyDescriptor prop)
        {

            string name = prop.Name;
            if (name.Equals("Location") || name.Equals("Size") || name.Equals("TabIndex") || name.Equals("TabStop") || 
                name.Equals("Enabled") || name.Equals("Visible"))
                return false;
 
            return prop.IsBrowsable;
        }


        /// <summary>
        /// Maps any id into the generated range. 100 gives 100/4 = 25, lifted to 10025; -42000
        /// gives 42000/4 = 10500, which already lies in the range and stays.
        /// </summary>
        internal static int GetPropertyId(int id)
        {
            //the result of GetHashCode can be negative, it may depend on .NET version
            //so is forced to be positive
            id = Math.Abs(id) / 4;

            if (id < GENERIC_PROPERTY_BASE_ID)  //IDs less than 10000 are used for registered commands
                id += GENERIC_PROPERTY_BASE_ID;

            return id;
        }
        /// <summary>
        /// Gives every property a distinct id, in list order. A clash adds one to the id and maps
        /// it again through GetPropertyId, repeating until the id is free. A second 10500 becomes
        /// 10501, then 10501/4 = 2625, lifted to 12625.
        /// </summary>
        private void fixDoubleIds(List<BrowsableProperty> propertyList)
        {
            Dictionary<int, int> idHash = new Dictionary<int, int>();
            foreach (BrowsableProperty bp in propertyList)
            {
                int newId = bp.id;
                while (idHash.ContainsKey(newId))
                {
                    newId = GetPropertyId(++newId);
                }
                idHash.Add(newId, newId);
                bp.id = newId;
            }


        }

        /// <summary>
        /// Sorts categories by name ignoring case, numbers them 0, 1, 2 in that order through idx,
        /// and sorts each category's own properties.
        /// </summary>
        private static List<Category> GetCategories(Dictionary<string, Category> categoryHash)
        {
            List<Category> categories = new List<Category>();
            categories.AddRange(categoryHash.Values);

            categories.Sort(delegate(Category category1, Category category2)
            {
                return String.Compare(category1.name, category2.name, true);
            });

            for (int i = 0; i < categories.Count; i++)
            {
                Category category = categories[i];
                category.idx = i;
                category.SortProperties();
            }

            return categories;
        }


        /// <summary>
        /// Builds a MagicType from its description. A BlobVector becomes a VectorType of the given
        /// rank, whose cells are either a .NET type found by name or a simple storage kind.
        /// BlobDotNet becomes a DotNetType found by name, and every other storage kind becomes a
        /// SimpleMagicType. byRef applies to the vector and its cell type alike, and FindType
        /// throws for an unknown name or a namespace.
        /// </summary>
        private MagicType MagicTypeDesciptionToMagicType(MagicTypeDesciption mt)
        {
            if (mt.storageAttr == StorageAttr.BlobVector)
            {
                Type elementType = null;
                MagicType elemenMagicType;

                if (mt.cellStorageAttr == StorageAttr.BlobDotNet)
                {
                    Debug.Assert(!string.IsNullOrEmpty(mt.DotNetTypeName));
                    elementType = FindType(mt.DotNetTypeName);
                    elemenMagicType = new DotNetType(elementType, mt.byRef);
                }
                else
                    elemenMagicType = new SimpleMagicType(mt.cellStorageAttr, mt.byRef);

                return new VectorType(mt.rank, elemenMagicType, mt.byRef);
            }
            else if (mt.storageAttr == StorageAttr.BlobDotNet)
            {
                Type type = FindType(mt.DotNetTypeName);
                return new DotNetType(type, mt.byRef);
            }
            else
                return new SimpleMagicType(mt.storageAttr, mt.byRef);
        }


        /// <summary>
        /// The match rank reported by isAssignableFrom is not needed here and is dropped.
        /// </summary>
        private bool checkIfAssignableFrom(string typeName1xml, string typeName2xml, bool isExplicit)
        {
            MagicTypeDesciption mtd = (MagicTypeDesciption)XMLUtils.Deserialze(typeName1xml, typeof(MagicTypeDesciption));
            MagicType inTypeInfo1 = MagicTypeDesciptionToMagicType(mtd);


            mtd = (MagicTypeDesciption)XMLUtils.Deserialze(typeName2xml, typeof(MagicTypeDesciption));
            MagicType inTypeInfo2 = MagicTypeDesciptionToMagicType(mtd);

            int matchRank;
            return inTypeInfo1.isAssignableFrom(inTypeInfo2, isExplicit, out matchRank);
        }



        /// <summary>
        /// Walks from contextType toward System.Object, stopping before it, and returns the kind of
        /// the first member named name declared directly on a visited type. It returns
        /// (MemberTypes)0 when none is found.
        /// </summary>
        private static MemberTypes findLowestMemeberType(Type contextType, string name)
        {
            MemberTypes retVal = (MemberTypes)0;
            BindingFlags bflags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly;

            while (contextType != typeof(object))     //go up toward the base type untill at least one overridden element is found
            {
                MemberInfo[] lowerMembers = contextType.GetMember(name, bflags);
                if (lowerMembers.Length > 0)
                {
                    retVal = lowerMembers[0].MemberType;
                    break;
                }
                contextType = contextType.BaseType;
            }

            return retVal;
        }

        /// <summary>
        /// Narrows several same-named members. When kinds are mixed, the kind declared lowest in
        /// the hierarchy wins. Methods, constructors and indexers can overload, so every member of
        /// that kind is kept. A field, event or plain property is resolved to the declaration
        /// nearest contextType; the result is empty if none is found before System.Object.
        /// </summary>
        private static MemberInfo[] removeOverritenMemebers(Type contextType, string name, MemberInfo[] memberInfos)
        {
            BindingFlags bflags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;

            Debug.Assert(memberInfos.Length > 1);

            MemberTypes memberType = memberInfos[0].MemberType;

            bool found = false;
            // Stops at the first member whose kind differs from that of element 0.
            for (int i = 1; i < memberInfos.Length && !found; i++)
            {
                if (memberType != memberInfos[i].MemberType)
                    found = true;
            }

            if (found)  //there is a mix (method, property) with the same name. GetMember will throw an exception
            {
                memberType = findLowestMemeberType(contextType, name);
            }

            MemberInfo[] retVal = contextType.GetMember(name, memberType, bflags | BindingFlags.FlattenHierarchy);

            bool isOverridable = (retVal[0] is MethodBase || (retVal[0] is PropertyInfo && ((PropertyInfo)retVal[0]).GetIndexParameters().Length > 0));
            if (isOverridable)
                return retVal;

            while (contextType != typeof(object))     //go up toward the base type untill at least one overridden element is found
            {
                MemberInfo[] lowerMembers = contextType.GetMember(name, memberType, bflags | BindingFlags.DeclaredOnly);
                if (lowerMembers.Length > 0)
                {
                    Debug.Assert(lowerMembers.Length == 1);
                    return lowerMembers;
                }
                contextType = contextType.BaseType;
            }

            return new MemberInfo[0];
        }


        /// <summary>
        /// One candidate overload: its per-argument match ranks (lower is better), its parameter
        /// count for tie-breaking, and whether findBestMatch still considers it.
        /// </summary>
        private class MemberMatch
        {
            internal MemberInfo member;
            internal int[] matchRanks;
            internal int parametersNumber;
            internal bool valid = true;

            internal MemberMatch(MemberInfo member, int[] matchRanks)
            {
                this.member = member;
                this.matchRanks = matchRanks;

                // For a property this counts its index parameters.
                parametersNumber = SeldaNex.getParameters(member).Length;
            }
        }


        /// <summary>
        /// Picks the member a signature selects. Methods, constructors and indexers need a
        /// signature and are collected when their parameters accept the arguments. A plain property
        /// is returned at once, unless a one-argument signature is given whose type cannot be
        /// assigned to it; the search then goes on. Any other member kind is returned at once. No
        /// candidate gives NO_SIGNATURE_MATCH, one candidate is returned, and several go to
        /// findBestMatch.
        /// </summary>
        private MemberInfo matchMemeber(MemberInfo[] memberInfos, ParametersSiganture inParams)
        {
            int[] matchRanks;

            List<MemberMatch> matchedMembers = new List<MemberMatch>();
            foreach (MemberInfo memberInfo in memberInfos)
            {
                if (memberInfo is MethodBase)
                {
                    if (inParams == null)
                        throw new DotNetException(new Result(ResultCode.SIGNATURE_NOT_SUPPLIED, memberInfo.Name + " is a " + memberInfo.MemberType + " and must have a signature "));

                    if (isMatch(inParams.list, getParameters(memberInfo), out matchRanks))
                        matchedMembers.Add(new MemberMatch(memberInfo, matchRanks));


                }
                else if (memberInfo is PropertyInfo)
                {
                    ParameterInfo[] pi = getParameters(memberInfo);
                    if (pi != null && pi.Length > 0)
                    {
                        if (inParams == null)
                            throw new DotNetException(new Result(ResultCode.SIGNATURE_NOT_SUPPLIED, memberInfo.Name + " is an indexer and must have a signature "));

                        if (isMatch(inParams.list, pi, out matchRanks))
                            matchedMembers.Add(new MemberMatch(memberInfo, matchRanks));
                    }
                    else
                    {
                        if (inParams != null && inParams.list.Count == 1)    //have to check for implicit conversion, if needed
                        {               //member is a simple property
                            int matchRank;
                            MagicType mt_member = new DotNetType(((PropertyInfo)memberInfo).PropertyType, false);
                            MagicType mt_inParams = MagicTypeDesciptionToMagicType(inParams.list[0]);
                            if (mt_member.isAssignableFrom(mt_inParams, false, out matchRank))
                                return memberInfo;
                        }
                        else
                            return memberInfo;
                    }
                }
                else // all other members are taken.
                    return memberInfo;
            }

            if (matchedMembers.Count == 0)
                throw new DotNetException(new Result(ResultCode.NO_SIGNATURE_MATCH));

            if (matchedMembers.Count == 1)
                return matchedMembers[0].member;

            // Several candidates can only come from the signature-checked branches, so inParams is
            // not null here.
            MemberInfo match = findBestMatch(matchedMembers, inParams.list.Count);

            if (match == null)
                throw new DotNetException(new Result(ResultCode.AMBIGIOUS_SIGNATURE_MATCH));


            return match;


        }

        /// <summary>
        /// At each argument position, candidates ranked worse than the best at that position are
        /// marked invalid. Invalid ones are then removed, and of those left only the ones with the
        /// fewest parameters are kept. A single survivor wins; otherwise the result is null. With
        /// ranks [0,1] and [1,0], position 0 rejects the second candidate and position 1 rejects
        /// the first, so the result is null and the match is ambiguous.
        /// </summary>
        private MemberInfo findBestMatch(List<MemberMatch> matchedMemebers, int argsNumber)
        {
            for (int i = 0; i < argsNumber; i++)     //compare matchRanks, each arg separately
            {
                matchedMemebers.Sort(delegate(MemberMatch memberMatch1, MemberMatch memberMatch2)
                {
                    // Sorting includes candidates already marked invalid, so one of them can still
                    // set the best rank at a later position, as in the [0,1] and [1,0] case.
                    return memberMatch1.matchRanks[i].CompareTo(memberMatch2.matchRanks[i]);
                });

                int firstMatchRank = matchedMemebers[0].matchRanks[i];
                foreach (MemberMatch mm in matchedMemebers)
                {
                    if (mm.matchRanks[i] > firstMatchRank)
                        mm.valid = false;
                }
            }

            int minNumberOfParams = int.MaxValue;
            for (int i = 0; i < matchedMemebers.Count; )
            {
                if (!matchedMemebers[i].valid) //if no solutions are found use the one with least number of parameters
                    matchedMemebers.RemoveAt(i);
                else
                {
                    if (matchedMemebers[i].parametersNumber < minNumberOfParams)
                        minNumberOfParams = matchedMemebers[i].parametersNumber;
                    i++;
                }
            }

            // Keeps only the candidates with the fewest parameters; an empty list stays empty and
            // gives null.
            for (int i = 0; i < matchedMemebers.Count; )
            {
                if (matchedMemebers[i].parametersNumber > minNumberOfParams)
                    matchedMemebers.RemoveAt(i);
                else
                    i++;
            }
            return matchedMemebers.Count == 1 ? matchedMemebers[0].member : null;
        }

        /// <summary>
        /// Methods and constructors give their parameters and properties their index parameters.
        /// Any other member asserts and gives null.
        /// </summary>
        private static ParameterInfo[] getParameters(MemberInfo memberInfo)
        {
            if (memberInfo is MethodBase)
                return ((MethodBase)memberInfo).GetParameters();
            else if (memberInfo is PropertyInfo)
                return ((PropertyInfo)memberInfo).GetIndexParameters();

            Debug.Assert(false);
            return null;
        }

        /// <summary>
        /// Counts the parameters getParameters reports, with 0 for member kinds that have none.
        /// </summary>
        private int getParamsLength(MemberInfo memberInfo)
        {
            ParameterInfo[] pi = getParameters(memberInfo);
            if (pi == null)
                return 0;

            return pi.Length;
        }


        /// <summary>
        /// A C# params parameter is marked in metadata by ParamArrayAttribute, which this looks
        /// for.
        /// </summary>
        internal static bool IsParams(ParameterInfo param)
        {
            Object[] allAttributes = param.GetCustomAttributes(true);
            foreach (Object attribute in allAttributes)
            {
                if (attribute is ParamArrayAttribute)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks arguments against parameters and records a rank per argument. Without params the
        /// counts must be equal; with a params last parameter, every other parameter still needs an
        /// argument. Each parameter is first tried directly, so an array passed for the params
        /// parameter matches as is. If that last one fails, the remaining arguments are matched one
        /// by one against its element type.
        /// </summary>
        private bool isMatch(List<MagicTypeDesciption> args, ParameterInfo[] paramInfo, out int[] matchRanks)
        {
            matchRanks = new int[args.Count];


            bool isParams = false;
            if (paramInfo.Length >= 1)
                isParams = IsParams(paramInfo[paramInfo.Length - 1]);

            if (isParams)
            {
                if (args.Count < paramInfo.Length - 1)
                    return false;
            }
            else
                if (args.Count != paramInfo.Length)
                    return false;

            for (int i = 0; i < paramInfo.Length; i++)
            {
                Type type1 = paramInfo[i].ParameterType;
                bool byRef = type1.IsByRef;
                if (byRef)                  // csc turns GetValue(int index) into GetValue(ref int idx) all by itself. Thus when trying to match methods with ref parameters (indexers too, as it seems), 
                {                           // we need to ignore by ref '&' when matching (SVN3356).
                    type1 = type1.GetElementType();
                }

                MagicType mt1 = new DotNetType(type1, byRef);
                // With params and no argument for the last parameter, mt2 is null. The test below
                // then stops before matchRanks[i], which would lie past the array's end, and
                // matchParams accepts the empty tail.
                MagicType mt2 = i >= args.Count ? null : MagicTypeDesciptionToMagicType(args[i]);

                if (mt2 == null || !mt1.isAssignableFrom(mt2, false, out matchRanks[i]))
                {
                    if (i == paramInfo.Length - 1 && isParams)
                    {
                        return matchParams(args, paramInfo, ref matchRanks);
                    }

                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Matches every argument from the params position onward against the params element type.
        /// Each rank gets 1 added, so the expanded form loses to an otherwise equal direct match.
        /// For Foo(params int[] x) called with two ints, both positions get the int-to-int rank
        /// plus one.
        /// </summary>
        private bool matchParams(List<MagicTypeDesciption> args, ParameterInfo[] paramInfo, ref int[] matchRanks)
        {
            int idx = paramInfo.Length - 1;

            Type type1 = paramInfo[idx].ParameterType.GetElementType();
            MagicType mt1 = new DotNetType(type1, false);

            for (int i = idx; i < args.Count; i++)
            {
                MagicType mt2 = MagicTypeDesciptionToMagicType(args[i]);

                if (!mt1.isAssignableFrom(mt2, false, out matchRanks[i]))
                    return false;
                matchRanks[i]++;
            }

            return true;
        }

        /// <summary>
        /// Compiles one source text against every loaded assembly except mscorlib. Each is
        /// referenced by file name, and its directory is added to the /lib option. For an assembly
        /// at dir\a.dll the reference is "a.dll" and /lib gets "dir" followed by a comma. The
        /// option is set only when the dictionary holds more than one entry, and without checkOnly
        /// the produced file is read back as base64.
        /// </summary>
        private string doCompileCode(string code, bool checkOnly)
        {
            Result result = new Result();

            CSharpCodeProvider provider = null;
            if (isAdvancedProvider)
                provider = getAdvancedProvider();
            else
                provider = new CSharpCodeProvider();
            
            CompilerParameters cp = new CompilerParameters();
            StringBuilder lib = new StringBuilder("/lib:");

            // checkOnly still compiles fully; it only keeps the output in memory instead of
            // writing a file.
            if (checkOnly)
                cp.GenerateInMemory = true;

            foreach (KeyValuePair<string, AssemblyProperty> pair in assemblies)
            {
                if (pair.Key != "mscorlib")
                {
                    string path = pair.Value.Assembly.Location;
                    string dir = Path.GetDirectoryName(path);
                    path = Path.GetFileName(path);
                    lib.Append('"' + dir + '"' + ',');
                    cp.ReferencedAssemblies.Add(path);
                }
            }
            if (assemblies.Count > 1)
                cp.CompilerOptions = lib.ToString();



            // Invoke compilation.
            CompilerResults results = provider.CompileAssemblyFromSource(cp, new string[] { code });

            // Return result.
            if (results.Errors.HasErrors)
            {
                // Errors also holds warnings: only a real error makes the result COMPILE_ERROR,
                // and any warnings are listed beside it.
                result.code = ResultCode.COMPILE_ERROR;
                result.compileErrors = new List<string>();
                result.description = "Compilation failed";
                foreach (object err in results.Errors)
                {
                    result.compileErrors.Add(err.ToString());
                }

                throw new DotNetException(result);
            }

            if (checkOnly)
                return null;

            // PathToAssembly is the file the compiler wrote, since GenerateInMemory is false on
            // this path; the whole file is read into memory.
            FileStream FS = new FileStream(results.PathToAssembly, FileMode.Open);
            BinaryReader BR = new BinaryReader(FS);
            byte[] bin = BR.ReadBytes((int)FS.Length);
            FS.Close();
            FS.Dispose();

            return System.Convert.ToBase64String(bin);
        }
        /// <summary>
        /// Passes CompilerVersion v3.5 as a provider option, which selects the C# compiler of that
        /// framework version.
        /// </summary>
        private static CSharpCodeProvider getAdvancedProvider()
        {
            return new CSharpCodeProvider(new Dictionary<string, string>() { { "CompilerVersion", "v3.5" } });
        }
    }

    #endregion
}
