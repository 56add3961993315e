using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Calabash.UI.Common
{
    /// <summary>
    /// Serves the ".xaml" manifest resources of the given assemblies that lie under one folder, as
    /// resource dictionaries read once, on first use.
    /// </summary>
    public class ManifestResourceDictionariesProvider : IResourceDictionaryProvider
    {
        private readonly Lazy<List<ResourceDictionary>> resources;

        public ManifestResourceDictionariesProvider(Assembly[] assemblies, params string[] folders)
        {
            // "resource", "styles" selects the names that contain ".resource.styles.".
            string folder_path = "." + string.Join(".", folders) + ".";
            resources = new Lazy<List<ResourceDictionary>>(() => assemblies
                .SelectMany(assembly => assembly.GetManifestResourceNames()
                    .Where(name => name.Contains(folder_path) && name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(name => name, StringComparer.Ordinal)
                    .Select(name =>
                    {
                        using (var stream = assembly.GetManifestResourceStream(name))
                        {
                            return (ResourceDictionary)XamlReader.Load(stream);
                        }
                    }))
                .ToList());
        }

        public IEnumerable<ResourceDictionary> Resources { get => resources.Value; }
    }
}
