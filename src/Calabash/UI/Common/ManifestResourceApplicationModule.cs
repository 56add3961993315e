using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Calabash.UI.Common
{
    /// <summary>
    /// A module served from an assembly's manifest resources: its dictionaries from
    /// resourceFolder/stylesFolder, its views from resourceFolder/viewFolder. The caller names the
    /// module with moduleId itself.
    /// </summary>
    public class ManifestResourceApplicationModule : IResourceDictionaryProvider, IUIElementFactory
    {
        private readonly Assembly assembly;
        private readonly string resourceFolder;
        private readonly string viewFolder;
        private readonly IResourceDictionaryProvider dictionaries;

        public ManifestResourceApplicationModule(Assembly assembly, string moduleId, string resourceFolder, string stylesFolder, string viewFolder)
        {
            this.assembly = assembly;
            this.resourceFolder = resourceFolder;
            this.viewFolder = viewFolder;
            this.dictionaries = new ManifestResourceDictionariesProvider(new[] { assembly }, resourceFolder, stylesFolder);
        }

        public IEnumerable<ResourceDictionary> Resources { get => dictionaries.Resources; }

        /// <summary>
        /// Loads a view, such as "main.xaml", with XamlReader.
        /// </summary>
        public FrameworkElement CreateUIElement(string resourceName)
        {
            using (var stream = GetStream(viewFolder + "." + resourceName))
            {
                return (FrameworkElement)XamlReader.Load(stream);
            }
        }

        /// <summary>
        /// Opens a manifest resource by its name under the resource folder, such as "view.main.xaml".
        /// Throws when there is none.
        /// </summary>
        public Stream GetStream(string resourceName)
        {
            string suffix = "." + resourceFolder + "." + resourceName.Replace('/', '.');
            string name = assembly.GetManifestResourceNames().FirstOrDefault(p => p.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                throw new FileNotFoundException($"No resource {resourceName} in {assembly.GetName().Name}");
            }
            return assembly.GetManifestResourceStream(name);
        }
    }
}
