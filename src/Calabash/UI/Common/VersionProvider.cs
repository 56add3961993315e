using System;
using System.Linq;
using System.Reflection;

namespace Calabash.UI.Common
{
    /// <summary>
    /// The file version of the loaded assembly of the given name.
    /// </summary>
    public class VersionProvider : IVersionProvider
    {
        private readonly string assemblyName;

        public VersionProvider(string assemblyName)
        {
            this.assemblyName = assemblyName;
        }

        public Version CoreFileVersion
        {
            get
            {
                var assembly = AppDomain.CurrentDomain.GetAssemblies().First(p => p.GetName().Name == assemblyName);
                var file_version = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
                return file_version != null ? Version.Parse(file_version.Version) : assembly.GetName().Version;
            }
        }
    }
}
