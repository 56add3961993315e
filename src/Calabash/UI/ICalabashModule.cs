using System.Collections.Generic;
using System.Windows;

namespace Calabash.UI
{
    public interface IResourceDictionaryProvider
    {
        IEnumerable<ResourceDictionary> Resources { get; }
    }

    public interface IUIElementFactory
    {
        /// <summary>
        /// Builds the element described by the named view.
        /// </summary>
        FrameworkElement CreateUIElement(string resourceName);
    }

    /// <summary>
    /// A component that brings its own dictionaries and views.
    /// </summary>
    public interface ICalabashModule : IResourceDictionaryProvider, IUIElementFactory
    {
        string Id { get; }
        string Name { get; }
    }
}
