/*
 * Exposes the "main" module, backed by this assembly's manifest resources. One inner instance
 * serves as both the resource-dictionary provider and the UI element factory, and Resources,
 * CreateUIElement and GetStream all forward to it. Resource names such as "main.xaml" or
 * "notifyIcon.xaml" are resolved through this instance.
 */
using Calabash.Common;
using Calabash.UI;
using Calabash.UI.Common;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;

namespace bgm.UI;

[Inject(LifetimeType.Singleton)]
internal class MainModule : ICalabashModule
{
    #region Fields
    /// <summary>
    /// Used as the Id, as the Name and as the module id passed to the manifest base.
    /// </summary>
    internal const string moduleId = "main";

    private readonly Internal_ManifestResourceApplicationModule instance;
    private readonly IResourceDictionaryProvider resourceDictionaryProvider;
    private readonly IUIElementFactory ui_elementFactory;
    #endregion

    public MainModule(ILoggerProvider loggerProvider)
    {
        // The same object is stored under both interfaces below, so resources and UI elements come
        // from one source.
        instance = new Internal_ManifestResourceApplicationModule(loggerProvider, moduleId);

        resourceDictionaryProvider = instance;
        ui_elementFactory = instance;
    }

    #region ICalabashModule
    public IEnumerable<ResourceDictionary> Resources { get => resourceDictionaryProvider.Resources; }
    public string Id { get => moduleId; }
    public string Name { get => moduleId; }
    public FrameworkElement CreateUIElement(string resourceName) => ui_elementFactory.CreateUIElement(resourceName);


    #endregion

    public Stream GetStream(string resourceName)
    {
        return instance.GetStream(resourceName);
    }

    class Internal_ManifestResourceApplicationModule : ManifestResourceApplicationModule
    {
        /// <summary>
        /// The base is given this assembly, the module id and the "resource", "styles" and "view"
        /// arguments.
        /// </summary>
        internal Internal_ManifestResourceApplicationModule(ILoggerProvider loggerProvider, string moduleId) : base(typeof(MainModule).Assembly, moduleId, "resource", "styles", "view")
        {

        }
    }
}
