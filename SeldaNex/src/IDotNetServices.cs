namespace SeldaNex
{
    /// <summary>
    /// The calls the development studio makes on this service. Each answer but IsValidAssembly is
    /// a Reply serialized as XML.
    /// </summary>
    public interface IDotNetServices
    {
        string AssembliesList();
        string LoadAssembly(string path, bool sync);
        bool IsValidAssembly(string path);
        string UnLoadAssembly(string name);
        string GetTypesList(string typeName, int filter, bool isStatic, bool wait);
        string AssemblyProperties(string name);
        string GetTypeDescription(string typeName, string name, string signature);
        string GetSignature(string typeName, string name, int elementType, bool isStatic, bool wait);
        string GetBrowsableProperties(string typeName);
        string IsAssignableFrom(string typeName1xml, string typeName2xml, bool isExplicit);
        string CompileCode(string code, bool checkOnly);
    }
}
