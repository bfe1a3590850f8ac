// Stand-in for System.GACManagedAccess, a wrapper of Windows' assembly cache API that no package
// registry serves. Own code, with only the members SeldaNex calls: it reads the global assembly
// cache of the runtime it runs on (under Mono, the gac folder beside the framework folder), laid
// out as gac/Name/Version_Culture_PublicKeyToken/Name.dll.
using System.Collections.Generic;
using System.IO;

namespace System.GACManagedAccess
{
    public class AssemblyCacheEnum
    {
        private readonly Queue<string> displayNames = new Queue<string>();

        /// <summary>
        /// Lists the assemblies of that simple name, or all of them when it is null.
        /// </summary>
        public AssemblyCacheEnum(string assemblyName)
        {
            string gac = AssemblyCache.GacFolder;
            if (!Directory.Exists(gac))
                return;

            foreach (string nameDir in Directory.GetDirectories(gac, assemblyName ?? "*"))
            {
                foreach (string versionDir in Directory.GetDirectories(nameDir))
                {
                    string[] parts = Path.GetFileName(versionDir).Split('_');
                    if (parts.Length == 3)
                        displayNames.Enqueue(string.Format("{0}, Version={1}, Culture={2}, PublicKeyToken={3}",
                            Path.GetFileName(nameDir), parts[0], parts[1] == "" ? "neutral" : parts[1], parts[2]));
                }
            }
        }

        /// <summary>
        /// The display name of the next assembly, null after the last.
        /// </summary>
        public string GetNextAssembly()
        {
            return displayNames.Count > 0 ? displayNames.Dequeue() : null;
        }
    }

    public static class AssemblyCache
    {
        internal static string GacFolder
        {
            get { return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(object).Assembly.Location)), "gac"); }
        }

        /// <summary>
        /// The file of the assembly that a display name such as "Name, Version=1.0.0.0,
        /// Culture=neutral, PublicKeyToken=0123456789abcdef" names.
        /// </summary>
        public static string QueryAssemblyInfo(string displayName)
        {
            Reflection.AssemblyName name = new Reflection.AssemblyName(displayName);
            string culture = name.CultureInfo == null ? "" : name.CultureInfo.Name;
            string token = BitConverter.ToString(name.GetPublicKeyToken() ?? new byte[0]).Replace("-", "").ToLowerInvariant();
            return Path.Combine(GacFolder, name.Name, name.Version + "_" + culture + "_" + token, name.Name + ".dll");
        }
    }
}
